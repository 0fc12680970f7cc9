/*
 * Drives a monitoring screen for the online services. On start it connects to Photon and, every
 * five seconds, writes player and room counts into statusText, playing an alert whenever a room is
 * available. It also logs into GameSparks under a fixed account. Only after that login succeeds
 * does it fetch the twenty most recent events every minute and lay them out as five text columns
 * under eventsGrid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;
using System.Globalization;

public class GameStatus : MonoBehaviour
{
    public Text statusText;

    public HorizontalLayoutGroup eventsGrid;

	public AudioClip alertClip;
	public AudioSource audioSource;

	void Start ()
    {

        PhotonNetwork.ConnectUsingSettings("0.1");

        StartCoroutine(RefreshPhotonStatsOnTimer());

        // GameSparks        
        new AuthenticationRequest()
            .SetUserName("gamestatus")
            .SetPassword("<gamesparks-password>")
            .Send((response) =>
            {
                // The response arrives later through this callback. On failure the event loop is
                // never started, while the Photon loop keeps running.
                if (!response.HasErrors)
                {
                    StartCoroutine(RefreshRecentEventsOnTimer());
                    Debug.Log("Player Authenticated...");
                }
                else
                {
                    Debug.Log("Error Authenticating Player...");
                }
            });
    }

    private IEnumerator RefreshRecentEventsOnTimer()
    {
        while (true)
        {
            RefreshRecentEvents();
            yield return new WaitForSeconds(60.0f);
        }
    }

    public void RefreshRecentEvents()
    {
         //Log Event
        new LogEventRequest()
            .SetEventKey("GetRecentEvents")
            .SetEventAttribute("count", 20)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    var events = response.ScriptData.GetGSDataList("results");                    
                    
                    // Headers are rewritten before rows are appended, because AddEventField only
                    // appends; without this reset, each refresh would stack onto the previous
                    // list.
                    InitEventFields();                                            

                    foreach (var currEvent in events)
                    {                        
                        int column = 0;
                        AddEventField(column++, currEvent.GetString("timestamp"));
                        AddEventField(column++, currEvent.GetString("userName"));
                        AddEventField(column++, currEvent.GetString("category"));
                        AddEventField(column++, currEvent.GetString("sc"));

                        // A missing value becomes an empty cell, which keeps all five columns the
                        // same height.
                        AddEventField(column++, currEvent.GetInt("value") == null ? null : "" + currEvent.GetInt("value"));

                    }
                    
                }
                else
                {
                    Debug.Log("Error getting events");
                }
            });
    }

    private void AddEventField(int column, string field)
    {
        if (field == null)
        {
            field = string.Empty;
        }
        Text text = eventsGrid.transform.GetChild(column).GetComponent<Text>();
        // Each field is cut to at most 50 characters and ends with a newline, so row n of every
        // column lines up. The column index must name a child of eventsGrid, so the grid needs at
        // least five Text children.
        text.text += field.Substring(0, Mathf.Min(50, field.Length)) + "\n";
    }

    private void InitEventFields()
    {
        CultureInfo ci = new CultureInfo("en-US");
        // The first header shows the refresh time in UTC with a fixed en-US format, so it reads
        // the same whatever the machine's locale.
        eventsGrid.transform.GetChild(0).GetComponent<Text>().text = System.DateTime.UtcNow.ToString("MMMM d, yyyy h:mm:ss tt", ci) + " (Now)\n";
        eventsGrid.transform.GetChild(1).GetComponent<Text>().text = "User\n";
        eventsGrid.transform.GetChild(2).GetComponent<Text>().text = "Category\n";
        eventsGrid.transform.GetChild(3).GetComponent<Text>().text = "Subcategory\n";
        eventsGrid.transform.GetChild(4).GetComponent<Text>().text = "Value\n";
    }


  

	private IEnumerator RefreshPhotonStatsOnTimer ()
    {
        while (true)
        {
            // Rooms minus the players beyond one per room: 4 rooms holding 6 players gives 4 - 2 =
            // 2, which is the number of one-player rooms when every room holds one or two players.
            int availableRooms = PhotonNetwork.countOfRooms - (PhotonNetwork.countOfPlayersInRooms - PhotonNetwork.countOfRooms);                        
            string status = string.Empty;
            status += "Total Online Players: " + PhotonNetwork.countOfPlayers + "\n";
            status += "Players Not In Rooms: " + PhotonNetwork.countOfPlayersOnMaster + "\n";
            status += "Players In Rooms: " + PhotonNetwork.countOfPlayersInRooms + "\n";
            status += "Total Rooms: " + PhotonNetwork.countOfRooms + "\n";
            status += "Available Rooms: " + availableRooms;

            statusText.text = status;

			if(availableRooms > 0)
			{
				// The alert plays again on every five-second pass while the count stays above
				// zero.
				audioSource.PlayOneShot(alertClip, 1.0f);
			}

            yield return new WaitForSeconds(5);
        }        
    }
}
