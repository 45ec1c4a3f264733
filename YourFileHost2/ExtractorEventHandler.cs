/*
 * Delegate signatures for extractor events and match events, each with its own argument type.
 */
namespace YourFileHost2 {
	//ハンドラはdelegateを継承している
	public delegate void ExtractorEventHandler(object sender, ExtractorEventArgs e);

	public delegate void MatchEventHandler(object sender, MatchEventArgs e);
}
