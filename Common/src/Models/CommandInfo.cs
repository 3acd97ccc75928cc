namespace Mars.Common.Models
{
    /// <summary>
    /// A voice command: Name is the semantic value that recognition returns, Title is shown to the
    /// user and Choices are the phrases now heard, one of the command's options.
    /// </summary>
    public class CommandInfo
    {
        public static readonly CommandChoice[] CaptureToTwainChoices =
        {
            new CommandChoice("Shoot", "Shoot", "Take a shot"),
            new CommandChoice("Capture", "Capture", "Take a picture")
        };

        public static readonly CommandChoice[] CaptureToFileChoices =
        {
            new CommandChoice("Save", "Save", "Save picture"),
            new CommandChoice("Store", "Store", "Store picture")
        };

        public static readonly CommandChoice[] UpdateAeAfChoices =
        {
            new CommandChoice("Focus", "Focus", "Adjust focus"),
            new CommandChoice("Update", "Update", "Update exposure")
        };

        public static readonly CommandInfo CaptureToTwain = new CommandInfo("CaptureToTwain", "Capture to TWAIN", CaptureToTwainChoices);
        public static readonly CommandInfo CaptureToFile = new CommandInfo("CaptureToFile", "Capture to file", CaptureToFileChoices);
        public static readonly CommandInfo UpdateAeAf = new CommandInfo("UpdateAeAf", "Update AE/AF", UpdateAeAfChoices);

        private CommandInfo(string name, string title, CommandChoice[] choices)
        {
            Name = name;
            Title = title;
            Choices = choices[0].Variants;
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public string[] Choices { get; set; }
    }

    /// <summary>
    /// One option of a command: the phrases that say it.
    /// </summary>
    public class CommandChoice
    {
        public CommandChoice(string name, params string[] variants)
        {
            Name = name;
            Variants = variants;
        }

        public string Name { get; private set; }

        public string[] Variants { get; private set; }
    }
}
