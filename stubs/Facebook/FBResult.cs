// Stand-in for the Facebook SDK for Unity 6.x FBResult (global): the answer to a login, graph call or app request.
/// <summary>The text of an answer (JSON) and its error, null when the call succeeded.</summary>
public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }

	public string Error { get; private set; }
}
