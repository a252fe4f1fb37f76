using UnityEngine;
using UnityEngine.UI;

// A row of the stats page: a localized label and its value.
public class StatsEntryUI : MonoBehaviour
{
    public Text LabelText;
    public Text ValueText;

    private string _locKey;

    public void Init(string locKey, string value)
    {
        _locKey = locKey;
        ValueText.text = value;
        UpdateLocalization();
    }

    public void UpdateLocalization()
    {
        LabelText.text = Localization.Get(_locKey);
    }
}
