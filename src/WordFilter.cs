/*
 * Strips listed words from text. Awake loads one wildcard pattern per line of a TextAsset, and
 * FilterText turns each pattern into a regex and deletes its matches case-insensitively. Patterns
 * run one after another on the running result, and an optional last pass removes punctuation.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class WordFilter : MonoBehaviour 
{	
	public static WordFilter instance;
	public TextAsset badwordsData;
	public string[] filteredWords;

	/// <summary>
	/// Stored as the shared instance when Unity constructs the component, before Awake runs.
	/// </summary>
	public WordFilter()
	{
		instance = this;
	}

	public void Awake()
	{
		// Splits on '\n' only; a trailing '\r' from Windows line endings is removed later by Trim.
		filteredWords = badwordsData.text.Split("\n"[0]);
	}
	
    public string FilterText(string text, bool removeNonAlphaNumeric = false)
    {
		if (text == null) return string.Empty;
		
        string filteredText = text;
		
        for (int i=0;i<filteredWords.Length; ++i) 
        {
		    // A blank line trims to an empty pattern, which matches only empty strings and leaves
		    // the text unchanged.
		    string wildcardSearch = filteredWords[i].Trim();
			
            string regexPattern = ToRegexPattern(wildcardSearch);

            filteredText = Regex.Replace(filteredText, regexPattern, string.Empty, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
		
        // Keeps word characters, dots and whitespace; everything else is deleted.
        if (removeNonAlphaNumeric)
    		filteredText = Regex.Replace(filteredText, @"[^\w\.\s]", "");
		
        return filteredText;
    }
	
    string ToRegexPattern(string wildcardSearch)
    {
        string regexPattern = Regex.Escape(wildcardSearch);

        // After escaping, '*' becomes a lazy '.*?' and '?' any single character, so "b?d" becomes
        // "b.d" and removes both bad and bed.
        regexPattern = regexPattern.Replace(@"\*", ".*?").Replace(@"\?", ".");

        // A leading '*' is stripped and replaced with an optional start-of-text boundary group.
        if (regexPattern.StartsWith(".*?"))
        {
            regexPattern = regexPattern.Substring(3);
            regexPattern = @"(^\b)*?" + regexPattern;
        }
       
        return regexPattern;
    }
}
