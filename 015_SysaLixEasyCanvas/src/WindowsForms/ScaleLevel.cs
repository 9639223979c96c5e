using System;
using System.Linq;

namespace SysaLix.EasyCanvas.WindowsForms
{
  /// <summary>
  /// The zoom steps of a canvas panel.
  /// </summary>
  public interface IScaleLevel
  {
    /// <summary>
    /// The next larger scale after current.
    /// </summary>
    float ZoomIn(float current);

    /// <summary>
    /// The next smaller scale before current.
    /// </summary>
    float ZoomOut(float current);
  }

  /// <summary>
  /// Zoom steps from 1 % to 6400 %.
  /// </summary>
  public class DefaultScaleLevel : IScaleLevel
  {
    private static readonly float[] DefaultLevels =
    {
      0.01f, 0.02f, 0.03f, 0.05f, 0.0625f, 0.1f, 0.125f, 0.2f, 0.25f, 0.33f, 0.5f, 0.67f, 0.75f,
      1f, 1.5f, 2f, 3f, 4f, 6f, 8f, 12f, 16f, 24f, 32f, 48f, 64f
    };

    public float[] Levels { get; set; } = DefaultLevels;

    public float ZoomIn(float current)
    {
      // A small margin so that a scale a rounding away from a step still moves on.
      var next = Levels.Where(d => d > current * 1.001f).DefaultIfEmpty(Levels.Max()).Min();
      return Math.Max(next, current);
    }

    public float ZoomOut(float current)
    {
      var previous = Levels.Where(d => d < current / 1.001f).DefaultIfEmpty(Levels.Min()).Max();
      return Math.Min(previous, current);
    }
  }
}
