// Stands in for Spine.CurveTimeline (spine-csharp): a keyed timeline whose keys are joined linearly or stepped.
namespace Spine
{
	public abstract class CurveTimeline : Timeline
	{
		private readonly bool[] m_stepped;

		protected CurveTimeline(int frameCount)
		{
			m_stepped = new bool[frameCount > 0 ? frameCount : 0];
		}

		/// <summary>The key at frameIndex holds its value until the next key.</summary>
		public void SetStepped(int frameIndex)
		{
			m_stepped[frameIndex] = true;
		}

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
