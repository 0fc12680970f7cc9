/// <summary>
/// Holds an alliance's id string and the integer time of its last collection.
/// </summary>
public class AllianceData {

    public string allianceId;
    public int lastCollectionTime;

}
