// Stand-in for RateBox (PaperPlaneTools): holds its counter and the prompt it was asked to show; shows nothing.
namespace PaperPlaneTools
{
    public class RateBox
    {
        public static RateBox Instance { get; } = new RateBox();

        public int CustomCounter { get; private set; }
        public string LastTitle { get; private set; }
        public string LastMessage { get; private set; }

        public void IncrementCustomCounter(int value = 1)
        {
            CustomCounter += value;
        }

        public void Show(string title, string message, string rateButtonTitle, string postponeButtonTitle, string rejectButtonTitle = null)
        {
            LastTitle = title;
            LastMessage = message;
        }
    }
}
