using UnityEngine;

// A course asset: its holes and where and how it shows on the course map.
public class CourseData : ScriptableObject
{
    public HoleData[] Holes;
    public bool Hidden;
    public int DefaultPosition;
    public bool IsNightTime;

    public bool IsHidden()
    {
        return Hidden;
    }
}
