namespace Telnolor.Social.Facebook
{
	/// <summary>The player's Facebook profile, as the graph's "/me" answers it (the fields keep the graph's names).</summary>
	public class ProfileInfo
	{
		public string id;
		public string name;
		public string first_name;
		public string last_name;
		public string email;
		public string gender;
		public string link;
		public string locale;
		public bool verified;
	}
}
