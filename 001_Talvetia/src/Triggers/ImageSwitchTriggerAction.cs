/*
 * Flips an image button between two image sources each time the trigger fires.
 */
using Xamarin.Forms;

namespace TalveTia.Triggers
{
    public class ImageSwitchTriggerAction : TriggerAction<ImageButton>
    {
        private string[] sources = new[]
        {
            "preferred_bw",
            "preferred_rgb"
        };
        
        private int currentSource = 0;

        protected override void Invoke(ImageButton imageButton)
        {
            // Starting at 0, the first call yields 1 (the second image) and the next yields 0.
            currentSource = ++currentSource % 2;
            imageButton.Source = sources[currentSource];
        }
    }
}
