/*
 * Adds keyboard navigation to a form. On start it selects the first entry of selectables. Tab
 * moves to the next entry and Shift+Tab to the previous one, both wrapping around, and Return
 * invokes enterEvent. Both keys act only while the selected object has a Selectable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class InputFieldKeyboardHandler : MonoBehaviour {

    private EventSystem system;
    public List<Selectable> selectables;
    public UnityEvent enterEvent;

    void Start()
    {
        system = EventSystem.current;

        SelectFirst();
    }

    public void SelectFirst()
    {
        if (selectables != null && selectables.Count > 0 && selectables[0] != null && system)        
        {
            system.SetSelectedGameObject(selectables[0].gameObject);
        }
    }

    void Update()
    {
        if(selectables.Count == 0)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Tab) && system.currentSelectedGameObject != null && system.currentSelectedGameObject.GetComponent<Selectable>() != null)
        {
            Selectable next = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? FindPrevious(system.currentSelectedGameObject.GetComponent<Selectable>()) : FindNext(system.currentSelectedGameObject.GetComponent<Selectable>());

            if (next != null)
            {
                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                {
                    inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret
                }
                system.SetSelectedGameObject(next.gameObject);
            }
        }
        else if (Input.GetKeyDown(KeyCode.Return) && system.currentSelectedGameObject != null && system.currentSelectedGameObject.GetComponent<Selectable>() != null && system.currentSelectedGameObject.activeInHierarchy)
        {
            enterEvent.Invoke();
        }
    }

    private Selectable FindNext(Selectable selectable)
    {
        // A current selection outside the list gives -1 here and so moves to entry 0. The last
        // entry wraps to the first.
        int index = selectables.IndexOf(selectable);
        index++;
        if (index >= selectables.Count)
        {
            index = 0;
        }

        return selectables[index];
    }

    private Selectable FindPrevious(Selectable selectable)
    {
        // Stepping back from entry 0, or from a selection outside the list (-1 becomes -2), wraps
        // to the last entry.
        int index = selectables.IndexOf(selectable);
        index--;
        if (index < 0)
        {
            index = selectables.Count - 1;
        }

        return selectables[index];
    }
}
