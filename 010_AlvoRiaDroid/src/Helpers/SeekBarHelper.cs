/*
 * Shifts values by Min so a zero-based seek bar covers Min to max; with Min 10, max 50 becomes 40
 * and progress 15 maps back to 25.
 */
using Android.Runtime;

namespace AlvoRia.Droid.Helpers
{
	[Preserve (AllMembers = true)]
    public class SeekBarHelper
    {
		public int Min { get; set; }
		public SeekBarHelper(int min=0)
        {
			Min = min;
        }

		public int ToSeekBarMax(int max)
		{
			return max - Min;
		}

		public int FromSeekBarMax(int max)
		{
			return max + Min;
		}

		public int ToSeekBarProgress(int value)
		{
			return value - Min;
		}

		public int FromSeekBarProgress(int value)
		{
			return value + Min;
		}
	}
}
