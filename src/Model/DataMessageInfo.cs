/*
 * Carries the label and the file text that DataQueue sends as one message.
 */
namespace Customs.RallaBex.Renvelio.Model
{
    public class DataMessageInfo
    {
        public string Label { get; set; }

        public string FileData { get; set; }
    }
}
