using Android.Views;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Sound parameter row: shown as the string row with the sound's name as its value; a tap
    /// opens the sound index browser to pick another.
    /// </summary>
    public class ConfigSoundViewHolder : ConfigStringViewHolder
    {
        public ConfigSoundViewHolder(ViewGroup parent) : base(parent)
        {
        }
    }
}
