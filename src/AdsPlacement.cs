/// <summary>
/// The game events at which AdsManager may show an interstitial.
/// </summary>
public interface AdsPlacement
{
	void OnGamePause();
	void OnGameComplete();
	void OnGameFail();
	void OnMoreGames();
	void OnSettings();
	void OnReplayButton();
	void OnMainMenuButton();
	void OnNextButton();
	void OnLoadingGameplay();
	void OnExit();
}
