// Stands in for AVPro Video's DisplayUGUI (RenderHeads.Media.AVProVideo), the uGUI graphic that shows a
// MediaPlayer's picture. Nothing is drawn; the code only switches it on and off.
namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : UnityEngine.UI.MaskableGraphic
    {
        public MediaPlayer _mediaPlayer;
    }
}
