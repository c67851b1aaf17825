// Stands in for Spine.CurveTimeline (spine-csharp): a keyed timeline whose keys are joined linearly or stepped.
namespace Spine
{
	public abstract class CurveTimeline : Timeline
	{
		private readonly bool[] m_stepped;

		/// <summary>
		/// The eased fraction between the key at frameIndex and the next one, for a linear fraction
		/// percent (0..1): linear keys give it back, stepped keys give 0.
		/// </summary>
		public float GetCurvePercent(int frameIndex, float percent)
		{
			if (frameIndex < 0 || frameIndex >= m_stepped.Length)
				return percent;
			return m_stepped[frameIndex] ? 0f : percent;
		}
	}
}
