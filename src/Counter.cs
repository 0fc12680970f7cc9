/*
 * Shows an integer followed by a title suffix, or overrideText instead when that is non-empty. The
 * value changes through Set, Add or clicks, and each change refreshes the text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Counter : MonoBehaviour
{
    public string title;
    public string overrideText;
    public Text counterText;
    public int counter;

    // Start is called before the first frame update
    void Start()
    {
        RefreshUI();
    }

    public void Set(int value)
    {
        counter = value;
        RefreshUI();
    }

    public void Add(int value)
    {
        counter += value;
        RefreshUI();
    }

    /// <summary>
    /// A plain click adds 1, and Control raises the step to 5. Shift subtracts instead, so
    /// Ctrl+Shift on 10 gives 5.
    /// </summary>
    public void HandleClick()
    {
        int bonus = (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) ? 5 : 1;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            counter -= bonus;
        }
        else
        {
            counter += bonus;
        }
        RefreshUI();
    }

    public void RefreshUI()
    {
        // Counter and title are joined with no separator, so 3 and "x" give "3x".
        counterText.text = (overrideText != null && overrideText != string.Empty) ? overrideText : counter + title;
    }
}
