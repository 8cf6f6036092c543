// Stand-in for NGUI's UISlider (NGUI not available here): a progress bar the player drags.
public class UISlider : UIProgressBar
{
}
