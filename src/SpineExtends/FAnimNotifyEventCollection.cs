using System;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// The notifies of a skeleton's animations, by animation name (HHHelper.TryGetValue finds the
	/// first entry of a name). Each entry's notifies are kept by ascending Time: the skeleton
	/// animation fires them in that order.
	/// </summary>
	[Serializable]
	public class FAnimNotifyEventCollection
	{
		[Serializable]
		public class AnimNotifyEventCollection
		{
			public string animationName;
			public FAnimNotifyEvent[] AnimNotifyEvents;

			public AnimNotifyEventCollection()
			{
			}

			public AnimNotifyEventCollection(string animationName, params FAnimNotifyEvent[] animNotifyEvents)
			{
				this.animationName = animationName;
				AnimNotifyEvents = animNotifyEvents;
				SortByTime();
			}

			/// <summary>Puts the notifies in ascending Time (same times keep their order).</summary>
			public void SortByTime()
			{
				if (AnimNotifyEvents == null)
					return;
				for (int i = 1; i < AnimNotifyEvents.Length; i++)
				{
					FAnimNotifyEvent item = AnimNotifyEvents[i];
					int k = i - 1;
					while (k >= 0 && AnimNotifyEvents[k].Time > item.Time)
					{
						AnimNotifyEvents[k + 1] = AnimNotifyEvents[k];
						k--;
					}
					AnimNotifyEvents[k + 1] = item;
				}
			}
		}

		public AnimNotifyEventCollection[] AnimNotifyCollection;
	}
}
