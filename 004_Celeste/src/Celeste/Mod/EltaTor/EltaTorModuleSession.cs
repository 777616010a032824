/*
 * Per-session golf scores, one int-to-int dictionary per course, each starting empty for a new
 * session.
 */
using System.Collections.Generic;

namespace Celeste.Mod.EltaTor;

public class EltaTorModuleSession : EverestModuleSession
{
    // golf course scores
    public Dictionary<int, int> CourseOneScores {get; set; } = new();
    public Dictionary<int, int> CourseTwoScores {get; set; } = new();
    public Dictionary<int, int> CourseThreeScores {get; set; } = new();

}
