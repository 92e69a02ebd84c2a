using UnityEngine;

// Versus Level Progression: as the base (child "Label"), plus the opponent marker (field opponent, a child holding a PlayerProfileView) that moves along the bar's width as the opponent's recorded time runs.
public class BoardVersusProgressBar : BaseBoardProgressBar
{
    public GameObject opponent;

    private int theOpponentTimeInMs;

    public void ShowInfo(UserProfile aProfile)
    {
        PlayerProfileView view = opponent.GetComponentInChildren<PlayerProfileView>();
        if (view != null)
            view.ShowInfo(aProfile);
    }

    public override void SetProgress(int opponentTimeInMs)
    {
        theOpponentTimeInMs = opponentTimeInMs;
        UpdateOpponent();
    }

    private void Update()
    {
        if (theOpponentTimeInMs > 0)
            UpdateOpponent();
    }

    private void UpdateOpponent()
    {
        BaseGame game = Toolbox.Shared.User.activeGame;
        float progress = game != null && theOpponentTimeInMs > 0 ? Mathf.Clamp01((float)game.playTimeInMs / theOpponentTimeInMs) : 0f;
        float width = transform is RectTransform ? ((RectTransform)transform).rect.width : 1f;

        Vector3 pos = opponent.transform.localPosition;
        opponent.transform.localPosition = new Vector3((progress - 0.5f) * width, pos.y, pos.z);
    }
}
