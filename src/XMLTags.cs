/// <summary>
/// Element and attribute names kept as constants so every lookup uses the same spelling; the
/// element names fit XMLParser's groupname and itemtag arguments, and the attribute names fit its
/// attribute lookups.
/// </summary>
public static class XMLTags{
	public const string xmlNameList = "lists";
	public const string xmlNamePlayer = "player";
	
	public const string xmlNameScores = "scorelist";
	public const string xmlNameTopScores = "topscore";
	public const string xmlNameStats = "statslist";
	
	public const string xmlAttributeBaseRank = "baserank";
	public const string xmlAttributePlayerRank = "playerrank";
	
	public const string xmlAttributePlayerName = "name";
	public const string xmlAttributeScore = "score";
	public const string xmlAttributeGamesPlayed = "gamesplayed";
	public const string xmlAttributeTimestamp = "playedwhen";
}
