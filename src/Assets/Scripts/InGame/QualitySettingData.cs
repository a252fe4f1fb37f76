/*
 * Maps the saved quality preset, GameData.QualityType in PlayerPrefs, to a QualityInfo of feature
 * switches and a localization key. CycleQuality moves to the next preset, saves it, then raises
 * OnSettingChanged with that preset and its info so that listeners can apply it.
 * GetQualityReplacement picks a water prefab's low-quality variant only when the setting is Low.
 */
using System;
using UnityEngine;

// Graphics quality presets; the chosen one is the setting GameData.QualityType.
public static class QualitySettingData
{
    public enum Setting
    {
        Low,
        Medium,
        High
    }

    [Serializable]
    public class QualityInfo
    {
        public bool EnableGrass;
        public bool EnableShadowProjector;
        public bool EnableBallShadow;
        public bool EnableArcShadow;
        public string LocName;

        public QualityInfo(bool grass, bool shadows, string locName)
        {
            EnableGrass = grass;
            // The constructor ties all three shadow switches to one flag. The fields are public
            // and serializable, so they can still be set one by one afterwards.
            EnableShadowProjector = EnableBallShadow = EnableArcShadow = shadows;
            LocName = locName;
        }
    }

    public delegate void QualityChangedDelegate(Setting newSetting, QualityInfo info);

    public static QualityChangedDelegate OnSettingChanged;

    // Indexed by Setting.
    private static readonly QualityInfo[] _infos =
    {
        new QualityInfo(false, false, "LOC_Quality_Low"),
        new QualityInfo(false, true, "LOC_Quality_Medium"),
        new QualityInfo(true, true, "LOC_Quality_High")
    };

    public static Setting QualitySetting
    {
        get { return GameData.QualityType; }
    }

    public static QualityInfo GetQualityInfo()
    {
        // The enum value is used as the array index, so the order of Setting must match the order
        // of _infos.
        return _infos[(int)QualitySetting];
    }

    // Low -> Medium -> High -> Low.
    public static void CycleQuality()
    {
        // The setting wraps around: High (2) + 1 = 3, and 3 % 3 = 0, which is Low.
        Setting setting = (Setting)(((int)QualitySetting + 1) % _infos.Length);
        // The setting is saved before the event fires, so listeners that read QualitySetting
        // already see the new value.
        GameData.QualityType = setting;
        if (OnSettingChanged != null)
        {
            OnSettingChanged(setting, _infos[(int)setting]);
        }
    }

    // The variant of a water replacement prefab to use at the current quality.
    public static UnityEngine.Object GetQualityReplacement(GameObject prefab)
    {
        // The prefab must carry a WaterBlockReplacement. Without a low variant, or at any quality
        // other than Low, the prefab itself is returned.
        GameObject low = prefab.GetComponent<WaterBlockReplacement>().LowQualityVersion;
        if (QualitySetting == Setting.Low && low != null)
        {
            return low;
        }
        return prefab;
    }
}
