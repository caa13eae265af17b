/*
 * Diagnostics entry with an image and two text lines that opens or triggers something. It carries
 * one of two callbacks: Action, which takes the VoiceStationInfo stored with it, or ActionAsync,
 * which takes a cancellation token.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Models.DeviceDiagnostics.Products.Sl6;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceDiagnostics.Items
{
    public class SubgroupItem : IDeviceDiagnosticsItem
    {
        public string Tag { get; set; }
        public string Image { get; set; }
        public string TextPrimary { get; set; }
        public string TextSecondary { get; set; }
        public VoiceStationInfo VsInfo { get; set; }
        public Action<VoiceStationInfo> Action { get; set; }
        public Func<CancellationToken, Task> ActionAsync { get; set; }

        /// <summary>
        /// Leaves ActionAsync null, so a caller must check which callback is set before invoking.
        /// </summary>
        public SubgroupItem(string image, string textPrimary, string textSecondary, VoiceStationInfo vsInfo, Action<VoiceStationInfo> action)
        {
            Tag = string.Empty;
            Image = image;
            TextPrimary = textPrimary;
            TextSecondary = textSecondary;
            VsInfo = vsInfo;
            Action = action;
        }

        /// <summary>
        /// Leaves Action and VsInfo null, and Tag is empty, unlike the overload below that takes a
        /// tag.
        /// </summary>
        public SubgroupItem(string image, string textPrimary, string textSecondary, Func<CancellationToken, Task> action)
        {
            Tag = string.Empty;
            Image = image;
            TextPrimary = textPrimary;
            TextSecondary = textSecondary;
            ActionAsync = action;
        }

               public SubgroupItem(string tag, string image, string textPrimary, string textSecondary, Func<CancellationToken, Task> action)
        {
            Tag = tag;
            Image = image;
            TextPrimary = textPrimary;
            TextSecondary = textSecondary;
            ActionAsync = action;
        }

        /// <summary>
        /// Status messages and enabled changes are ignored.
        /// </summary>
        public void OnValueUpdated(SlProtocolMessage message)
        {
            return;
        }

        public void OnEnabledUpdated(bool enabled)
        {
            return;
        }
    }
}
