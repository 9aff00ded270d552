namespace pdf2word.Properties
{
    
    
    /// <summary>
    /// Settings 的设计器支持类
    /// </summary>
    internal sealed class Settings
    {

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
