// Stand-in for NGUI's UIScrollBar (NGUI not available here): a slider that shows a scroll view's position.
public class UIScrollBar : UISlider
{
}
