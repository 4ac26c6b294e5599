using UnityEngine;

// Handles the visual representation of an individual score entry
// showing, as requested: 
// - if this is a highlighted entry
// - the player score, containing 
//   - the name (22 char)
//   - the rank (number)
//   - the score (xxx)

public class ScoreListEntryHandler : MonoBehaviour {
	
	private const string rankFormatString  = "{0,7}";
	/// <summary>
	/// Right-aligned in 6 characters with at least one digit, so 42 becomes "    42" and 0 becomes
	/// "     0".
	/// </summary>
	private const string scoreFormatString = "{0,6:##0}";
	private const int    nameLengthMax     = 22;
	
	public SpriteText rankSpriteText;
	public SpriteText nameSpriteText;
	public SpriteText scoreSpriteText;
	public UIButton backgroundDummy;
	
	private static Color highlightColor = new Color(1.0f,0.7f,0.0f);
	private static Color highlightBackColor = new Color(0.0f,0.7f,1.0f);
	private static Color defaultColor = Color.white;
	
	// accessors
	
	public int rank {
		// int.Parse accepts the leading padding added by the format strings, so rank and score
		// read back as numbers.
		get { return int.Parse(rankSpriteText.Text); }
		set { rankSpriteText.Text = string.Format(rankFormatString,value); }
	}
	
	public string playerName {
		get { return nameSpriteText.Text; }
		set { 
			nameSpriteText.Text = value;
		}
	}
	
	public int score {
		get { return int.Parse(scoreSpriteText.Text); }
		set { scoreSpriteText.Text = string.Format(scoreFormatString,value);}
	}
	
	public bool highlight {
		set {
			if (value) {
				backgroundDummy.Color = highlightBackColor;
				scoreSpriteText.Color = nameSpriteText.Color = rankSpriteText.Color = highlightColor;
			} else {
				backgroundDummy.Color = defaultColor;
				scoreSpriteText.Color = nameSpriteText.Color = rankSpriteText.Color = defaultColor;			 
			}
		}
	}	
}
