/*
 * Serializable wrapper holding a list of achievements.
 */
using System.Collections.Generic;
using System;

namespace Jalbelio.Achievements
{
  [Serializable]
  public class AchievementsList
  {
    public List<Achievement> list;
  }
}
