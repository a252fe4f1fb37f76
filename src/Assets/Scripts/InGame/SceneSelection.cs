using UnityEngine;

// Marks a menu terrain as the map entry of a course, or of one of its holes when Hole is set.
public class SceneSelection : MonoBehaviour
{
    public const float X_OFFSET_PER_COURSE = 30f;

    public CourseData Course;
    /// <summary>
    /// Left null on a course's entry; only such entries open the course panel on a tap.
    /// </summary>
    public HoleData Hole;
}
