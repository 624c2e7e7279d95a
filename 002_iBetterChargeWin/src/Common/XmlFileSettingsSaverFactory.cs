
namespace Common
{
    public static class XmlFileSettingsSaverFactory
    {
        /// <summary>
        /// Creates the xml settings file and adds it to the resources
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns> The settings file, or null if it could not be created </returns>
        public static SettingsFile Create(string fileName)
        {
            SettingsFile resultXmlFileSettingsSaver;

            try
            {
                if (UiApp.IsDesktopApp(true))
                {
                    SettingsFile xmlFileSettingsSaver = new SettingsFile();

                    xmlFileSettingsSaver.FilePath = WorkDirHelper.GetFullPath(fileName);
                    xmlFileSettingsSaver.AreXmlAttributesAllowed = true;
                    xmlFileSettingsSaver.Initialize(true);

                    xmlFileSettingsSaver.AddToResources(ResourceKeys.SettingsFile);

                    resultXmlFileSettingsSaver = xmlFileSettingsSaver;
                }
                else
                {
                    resultXmlFileSettingsSaver = null;
                }
            }
            catch
            {
                resultXmlFileSettingsSaver = null;
            }
            return resultXmlFileSettingsSaver;
        }
    }
}
