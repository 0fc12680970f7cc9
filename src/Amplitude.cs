/*
 * Reports user properties and game events to Amplitude's HTTP endpoints as form posts. The static
 * entry points log the call, build the JSON payload by string concatenation and hand it to the
 * singleton instance. The instance posts it with WWW and starts a coroutine that waits on the
 * reply and logs errors. userID is shared static state read into every payload, and logEvent sends
 * nothing while it is empty, so setUserId must come first. The session id is fixed once in Start
 * and stamped on every event.
 */
using UnityEngine;
using System.Collections;

public class Amplitude : MonoBehaviour {
    public static string AmplitudeAPIKey = "YOUR_AMPLITUDE_API_KEY";

    public static Amplitude instance; //Singleton

    // Variables
    public static int eventCount;
    /// <summary>
    /// Null or empty makes logEvent return early; on the identify path a null value concatenates as
    /// an empty string.
    /// </summary>
    public static string userID;
    private long mSessionID;

    void Start() {
        instance = this; //Since this class is attached to an object, Start(), is the only function, besides awake, that actually gets called
        // The cast binds before the multiplication, so the fraction is dropped first: 12.7 becomes
        // 12 and then 12000.
        mSessionID = (long)GameEngine.instance.UnixTimestamp(true) * 1000; // multiplied by 1000
        Debug.Log("Amplitude.cs sessionID: " + mSessionID);
    }

    private Amplitude() {
        instance = this;
    }

    /// <summary>
    /// Creates an instance through the constructor when Start has not yet registered one, then
    /// posts the identify record.
    /// </summary>
    public static void SendIdentifyRequest(string property, string value) {
        if (instance == null) {
            instance = new Amplitude();
        }

        instance.SubmitWWWIdentify(property, value);
    }


    public static void setUserId(string str) {
        Debug.Log("Amplitude.cs:setUserId(" + str + ")");

        userID = str;
        // With both arguments empty, user_properties becomes {"":""}, so the new user id is sent
        // with a single empty-named property.
        SendIdentifyRequest(string.Empty, string.Empty);
    }

    public static void setUserProperty(string property, string value) {
        Debug.Log("Amplitude.cs:setUserProperty(" + property + ", " + value + ")");

        SendIdentifyRequest(property, value);
    }

    public static void setUserPropertyInt(string property, int value) {
        Debug.Log("Amplitude.cs:setUserPropertyInt(" + property + ", " + value + ")");

        // SubmitWWWIdentify quotes every value, so the number travels as a JSON string: 5 becomes
        // {"level":"5"}.
        SendIdentifyRequest(property, value.ToString());
    }

    public static void setAoRUnityReady() {
        Debug.Log("Amplitude.cs:setAoRUnityReady()");
    }

    public static void logEvent(string category, string sc, string ssc, int value, string version) {
        if (userID == null || userID == string.Empty) {
            Debug.Log("Amplitude.cs cannot log event without a userID set.");
            return;
        }

        Debug.Log("Amplitude.cs:logEvent(" + category + ", " + sc + ", " + ssc + ", " + value + ", " + version + ")");
        // JsonUtility writes the public fields, giving for example
        // {"sc":"menu","ssc":"shop","value":3,"version":"1.0"}; the category becomes event_type
        // rather than a property.
        AmplitudeEventProperties mEventPropertiesInput = new AmplitudeEventProperties();
        mEventPropertiesInput.sc = sc;
        mEventPropertiesInput.ssc = ssc;
        mEventPropertiesInput.value = value;
        mEventPropertiesInput.version = version;
        string mEventPropertiesJson = JsonUtility.ToJson(mEventPropertiesInput);
        instance.SubmitWWWEvent(category, mEventPropertiesJson);
    }

    //Call to change a property
    public void SubmitWWWIdentify(string property, string value) {
        string url = "https://api.amplitude.com/identify";
        WWWForm postData = new WWWForm();
        // One key-value pair per request, later nested as user_properties in a one-element array
        // beside the user id, language, OS and platform strings.
        string identification = "{\"" + property + "\":\"" + value + "\"}";

        string inputUserID = "\"" + userID + "\""; // Add quotes
        identification = "[{\"user_id\":" + inputUserID + ",\"language\":\"" + Application.systemLanguage + "\",\"os_name\":\"" + SystemInfo.operatingSystem + "\",\"platform\":\"" + Application.platform + "\",\"user_properties\":" + identification + "}]";
        postData.AddField("api_key", AmplitudeAPIKey);
        postData.AddField("identification", identification);
        WWW wwwRequest = new WWW(url, postData);  // Set up WWW Post

        StartCoroutine(WaitForRequestResult(wwwRequest, identification));   // Start Co-routine
    }

    /// <summary>
    /// Sends a bare event with only user id, session id and type, and no event_properties.
    /// </summary>
    public void SubmitWWWEvent(string eventType) {
        string url = "https://api.amplitude.com/httpapi";
        WWWForm postData = new WWWForm();
        string eventData = string.Empty;

        string inputUserId = "\"" + userID + "\""; // Add quotes
        eventData = "[{\"user_id\":" + inputUserId + ",\"session_id\":" + mSessionID +
                    ",\"event_type\":\"" + eventType + "\"}]";

        postData.AddField("api_key", AmplitudeAPIKey);
        postData.AddField("event", eventData);
        
        WWW wwwRequest = new WWW(url, postData);  // Set up WWW Post

        StartCoroutine(WaitForRequestResult(wwwRequest, eventData));   // Start Co-routine
    }


    public void SubmitWWWEvent(string eventType, string propertiesJson) {
        string url = "https://api.amplitude.com/httpapi";
        WWWForm postData = new WWWForm();

        string inputUserId = "\"" + userID + "\""; // Add quotes
        // The parameter is reused to hold the full wrapped array, so the coroutine logs the
        // complete payload on error.
        propertiesJson = "[{\"user_id\":" + inputUserId + ",\"event_type\":\"" + eventType + "\",\"session_id\":" + mSessionID + ",\"event_properties\":" + propertiesJson + "}]";
        postData.AddField("api_key", AmplitudeAPIKey);
        postData.AddField("event", propertiesJson);
        WWW wwwRequest = new WWW(url, postData);  // Set up WWW Post

        StartCoroutine(WaitForRequestResult(wwwRequest, propertiesJson));   // Start Co-routine
    }

    [System.Serializable]
    public class AmplitudeEventProperties {
        public string sc; // menu view, button pressed, payment, etc.
        public string ssc; // store name, store item
        public int value;
        public string version;
    }

    /// <summary>
    /// Waits on the WWW, logs any error or timeout with the url and payload, and disposes the
    /// request on every path past the null check.
    /// </summary>
    public IEnumerator WaitForRequestResult(WWW request, string jsonString) {
        yield return request; // wait for request to finish

        if (request == null) {
            Debug.Log("Amplitude.cs request is null");
            yield break;
        }

        // See if there was a timeout error
        float timeSinceStart = 0.0f;
        bool requestDone = false;
        // Polls every 0.5 seconds for up to 5 seconds; an error found here is logged and the
        // request disposed.
        while (request != null && requestDone == false && timeSinceStart < 5.0f) {
            requestDone = request.isDone;

            if (requestDone == false) {
                yield return new WaitForSeconds(0.5f);
            } else {
                // An empty error string counts as success, the same as null.
                if (request.error != null && request.error != string.Empty) {
                    Debug.Log("Amplitude.cs WWW request with URL: " + request.url + " and jsonstring: " + jsonString+
                                    " has error: " + request.error);

                    request.Dispose();
                    yield break;
                }
            }
        }

        // All done
        if (requestDone == true && (request.error == null || request.error == string.Empty)) {
        } else {
            // Reached when the loop ends without the request reporting done, since the error case
            // has already returned; success falls into the empty branch above.
            Debug.Log("Amplitude.cs request with URL:" + request.url + " timed out at 5 seconds.");
        }
        
        if (request != null) {
            request.Dispose();
            request = null;
        }
    }
}
