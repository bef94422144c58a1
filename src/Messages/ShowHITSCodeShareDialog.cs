/*
 * A message that requests the share dialog and carries the code string it was built with.
 */
namespace OnboardMemoryManager.Messages
{
    public class ShowHITSCodeShareDialog
    {
        public string Code { get; set; }

        public ShowHITSCodeShareDialog(string code)
        {
            Code = code;
        }
    }
}
