using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the simulation's current time as text and refreshes it every frame.
/// </summary>
public class TimeboardController : MonoBehaviour {
    Text _timeText;
    TimeManager _timeManager;

    // Use this for initialization
    void Start () {
        _timeText = GetComponent<Text>();
        _timeManager = Utility.GetTimeManager();
    }

    // Update is called once per frame
    void Update()
    {
        // "N2" gives two decimals with culture-specific group separators. For example, 1234.5
        // shows as "1,234.50" under an English culture.
        _timeText.text = _timeManager.GetCurrentTime().ToString("N2");
    }
}
