/*
 * Serializable record of one alliance with its id, name, description, owner fields, member count
 * and members.
 */
using System.Collections.Generic;

[System.Serializable]
public class AllianceDoc : object
{

	public string allianceId;
	public string allianceName;
	public string allianceDescription;
	public string allianceOwnerName;
	public string owner;
	public int numMembers = 0;
	public List<AllianceMember> members;
}
