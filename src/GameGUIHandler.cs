/*
 * Presents the in-game HUD, the pause and results panels and the high-score panel through EZGUI
 * widgets. GameController pushes values in through the write-only properties and calls the
 * OnPaused and OnResults methods, while the button callbacks here forward back to GameController's
 * OnGui methods. Awake throws if any required widget is unassigned and dismisses both panels.
 * Start colours the HUD background by game mode.
 */
using UnityEngine;

public class GameGUIHandler : MonoBehaviour {

    public UIProgressBar guiEnergyBar;
    public SimpleSprite guiHUDBackground;
    public SpriteText guiScoreText;
    public SpriteText guiDistanceText;
    public SpriteText guiLifeCount;
    public SpriteText guiPlayerNameDisplay;
    public SpriteText guiResultsScoreText;
    public SpriteText guiResultsBestScoreText;
    public UIStateToggleBtn guiPauseButton;
    public UITextField guiPlayerNameInput;
    public UIPanel guiPausePanel;
    public UIPanel guiResultsPanel;
    public GameObject scorePanelPrefab;
    public Color guiHUDColorClassic = new Color(1.0f,1.0f,1.0f);
    public Color guiHUDColorExtended = new Color(0.5f,0.5f,0.5f);

    private exSprite guiLife;
    private GameController gameCtrl;
    private UIManager ezGuiCtrl;
    private ScorePanelHandler scorePanelCtrl = null;

    private void Awake() {
        // Reading the controller through instance lets this script find it whether or not the
        // controller's Awake has run yet.
        gameCtrl = GameController.instance;
        // Sanity checking: We need all of the following to be set, in order to work properly ... 
        if(guiEnergyBar == null || guiHUDBackground == null || guiPauseButton == null || guiScoreText == null || guiDistanceText == null
            || guiPlayerNameDisplay == null || guiPlayerNameInput == null || guiLifeCount == null || guiPausePanel == null
            || guiResultsPanel == null || guiResultsScoreText == null || guiResultsBestScoreText == null || scorePanelPrefab == null)
        {
            throw new System.Exception("Game GUI setup: GameGui components not completely set...");
        }
        ezGuiCtrl = FindObjectOfType(typeof(UIManager)) as UIManager;
        if(ezGuiCtrl == null)
            throw new System.Exception("Game GUI Init: ezGui-UIManager not found !!!");

        // GUI mode is defined per prefab ... it comes in distinct flavours in this game.
        guiPausePanel.Dismiss();
        guiResultsPanel.Dismiss();
        // This sets customKeyboard on the name input field.
        guiPlayerNameInput.customKeyboard=true;
    }
    private void Start() {
        // Request correct Mode-Colours
        guiHUDBackground.Color = gameCtrl.extendedGameMode ? guiHUDColorExtended : guiHUDColorClassic;
    }

    #region guiFunctions
    public string playerName {
        get {
            // An empty input falls back to the stored score name, then to GameScore.DefaultName.
            // The fallback is written into the field, so reading the name can change it.
            if(string.IsNullOrEmpty(guiPlayerNameInput.Text)) {
                guiPlayerNameInput.Text = gameCtrl.gameScore.playerName;
                if(string.IsNullOrEmpty(guiPlayerNameInput.Text)) {
                    guiPlayerNameInput.Text = GameScore.DefaultName;
                }
            }
            return guiPlayerNameInput.Text;
        }
        set {
            // The setter writes the name to both the editable field and the HUD display.
            guiPlayerNameInput.Text = guiPlayerNameDisplay.Text = value;
        }
    }
    /// <summary>
    /// A value of 3 is shown as "x3".
    /// </summary>
    public int lifeCount { set { guiLifeCount.Text = "x" + value; } }
    /// <summary>
    /// The energy is divided by 100, so 100 energy fills the bar.
    /// </summary>
    public float energyValue { set { guiEnergyBar.Value = value / 100; } }
    /// <summary>
    /// The custom 00000 format pads and rounds to five digits: 123.6 is shown as "DISTANCE: 00124".
    /// The width of 4 is smaller than that, so it never adds padding.
    /// </summary>
    private const string guiDistanceFormat = "DISTANCE: {0,4:00000}";
    public float distance { set { guiDistanceText.Text = string.Format(guiDistanceFormat, value); } }
    private const string guiScoreFormat = "TOTAL: {0,4:00000}";
    public int score { set { guiScoreText.Text = string.Format(guiScoreFormat, value); } }
    public int resultsScore { set { guiResultsScoreText.Text = string.Format("{0}", value); } }
    public int resultsBestScore { set { guiResultsBestScoreText.Text = string.Format("{0}", value); } }
    private System.Collections.IEnumerator ShowResultsDelayed(int score, int bestscore, float delay) {
        yield return new WaitForSeconds(delay);
        OnResultsShow(score, bestscore);
    }
    public void OnResultsShow(int score, int bestscore, float delay) {
        // The assignment evaluates to false, so one line hides both the pause button and the name
        // display at once. The panel itself only appears after the delay.
        guiPlayerNameDisplay.gameObject.SetActive(guiPauseButton.gameObject.active = false);
        StartCoroutine(ShowResultsDelayed(score, bestscore, delay));
    }
    public void OnResultsShow(int score, int bestscore) {
        guiPlayerNameDisplay.gameObject.SetActive(guiPauseButton.gameObject.active = false);
        resultsScore = score;
        resultsBestScore = bestscore;
        guiResultsPanel.BringIn();
    }
    public void OnResultsHide() {
        // This shows the pause button and the name display again, reversing the results overloads.
        guiPlayerNameDisplay.gameObject.SetActive(guiPauseButton.gameObject.active = true);
        guiResultsPanel.Dismiss();
    }
    public void OnPaused() {
        guiPausePanel.BringIn();
    }
    public void OnUnpaused() {
        guiPausePanel.Dismiss();
    }
    #endregion

    #region button_callbaks
    public void OnPausePressed() {
        gameCtrl.OnGuiPausePressed();
    }
    public void OnResumePressed() {
        gameCtrl.OnGuiPausePressed();
    }
    public void OnRestartPressed() {
        gameCtrl.OnGuiRestartPressed();
    }
    public void OnResultsGoPressed() {
        // The name is stored in the score record and read back. If the record changes it on
        // assignment, the field is updated to match before the game restarts.
        gameCtrl.gameScore.playerName = playerName;
        if(gameCtrl.gameScore.playerName != playerName)
            playerName = gameCtrl.gameScore.playerName;
        if(guiResultsPanel.gameObject.active) {
            guiResultsPanel.Dismiss();
        }
        gameCtrl.OnGuiRestartPressed();
    }
    #region scorepanel
    public void OnHighScoresPressed() {
        // The panel is created on first use only. It keeps the prefab's world position as its
        // local position under the UIManager and starts dismissed.
        if(scorePanelCtrl == null) {
            // prepare ScorePanel. Because it's an expensive instance state, we will not destroy it on closing,
            // but merely drag it off-screen, leaving all instance vars intact
            scorePanelCtrl = (GameObject.Instantiate(scorePanelPrefab) as GameObject).GetComponent<ScorePanelHandler>();
            scorePanelCtrl.masterCtrl = this;
            scorePanelCtrl.gameScore = gameCtrl.gameScore;

            Vector3 scorePanelPos = scorePanelCtrl.transform.position;
            scorePanelCtrl.transform.parent = ezGuiCtrl.transform;
            scorePanelCtrl.panel.Dismiss();
            scorePanelCtrl.transform.localPosition = scorePanelPos;
        }
        // Without a persistence handler, the panel shows classic scores.
        if(gameCtrl.eternalFlame != null) {
            // If eternal flame persistance is present, use it ...
            scorePanelCtrl.extendedScoresActive = gameCtrl.eternalFlame.extendedGameMode;
        } else {// if not ... use classic as default
            scorePanelCtrl.extendedScoresActive = false;
        }

        scorePanelCtrl.modeButtonsEnabled = false;
        scorePanelCtrl.panel.BringIn();
    }
    public void OnScorePanelQuitPressed() {
        scorePanelCtrl.panel.Dismiss();
    }
    #endregion
    public void OnQuitPressed() {
        // The score panel is destroyed and the reference cleared, so a later request builds a
        // fresh one.
        gameCtrl.OnGuiQuitPressed();
        if(scorePanelCtrl)
            Destroy(scorePanelCtrl.gameObject);
        scorePanelCtrl = null;
    }
    #endregion
}
