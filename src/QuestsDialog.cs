/*
 * Creates the quests view from a prefab once, under a fixed parent, and reloads it on each Load.
 * Close hides the dialog and fires onComplete once, then clears it.
 */
using UnityEngine;
using System;

public class QuestsDialog : MonoBehaviour
{
	public GameObject questsViewPrefab;
	public Transform questsViewParent;
	
	private QuestsView questsView;

	public Action onComplete;
	
	public void Load()
	{
		if (questsView == null)
		{
			questsView = Instantiate(questsViewPrefab).GetComponent<QuestsView>();
			questsView.transform.SetParent(questsViewParent, false);
		}
		
		questsView.Load();
	}
	
	public void Close()
	{
		gameObject.SetActive(false);
		if (onComplete != null)
			onComplete();
		onComplete = null;
	}
}
