/// <summary>
/// A screen of the game (Menu, TalentsPicker, DeckBuilder, Play), as GameManager drives it.
/// </summary>
public interface IState
{
	void Enter();
	/// <summary>
	/// SaveController calls Exit on the current state before each scene load it triggers.
	/// </summary>
	void Exit();
	void DoUpdate();
	void ActivateCard(Card card);
	string ActionDisplayCard(Card card);
	void PositionObjects(CanvasPositioner positions);
	void UpdateAllCardLines();
}
