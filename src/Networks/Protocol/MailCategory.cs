namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The kind of a mail in the mailbox (MailMessageInfoData.MailCategory) and the mailbox tab
	/// that lists it: 1 wealth (gold, crystals), 2 play tickets, 3 items. ALL is the tab that
	/// lists every mail; no mail has it. The tab toggles are found by these names (ToString).
	/// </summary>
	public enum MailCategory
	{
		MAIL_CATEGORY_ALL = 0,
		MAIL_CATEGORY_WEALTH = 1,
		MAIL_CATEGORY_PLAY_TICKET = 2,
		MAIL_CATEGORY_ITEM = 3,
	}
}
