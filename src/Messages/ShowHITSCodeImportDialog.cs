/*
 * A message that requests the code import dialog and carries a callback taking a string and
 * returning a bool.
 */
using System;

namespace OnboardMemoryManager.Messages
{
    public class ShowHITSCodeImportDialog
    {
        public Func<string, bool> OnImportCallback { get; set; }

        public ShowHITSCodeImportDialog(Func<string, bool> onImportCallback)
        {
            OnImportCallback = onImportCallback;
        }
    }
}
