using System.Threading;
using System.Windows;

namespace VLauncher
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 런처는 하나만 실행 (ChangeNewLauncher 가 새 런처를 띄우기 전에 해제한다)
            bool bCreatedNew;
            Mutex mtx = new Mutex(true, "VLauncher", out bCreatedNew);
            if (!bCreatedNew)
            {
                Shutdown();
                return;
            }

            MainWindow mainWindow = new MainWindow(mtx);
            mainWindow.SetArgs(e);
            mainWindow.Show();
        }
    }
}
