/*
 * Registers logging for unhandled exceptions on the UI thread, on other threads and in unobserved
 * tasks, then logs start and exit. When 사용기한.지났나 is true at startup, it shows a stop box and shuts
 * down.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using DorvoVex.Logging;
using DorvoVex.Services;

namespace DorvoVex;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        DispatcherUnhandledException += UI스레드예외_처리;

        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // ExceptionObject is typed as object, so a thrown value that is not an Exception is
            // not logged.
            if (args.ExceptionObject is Exception ex)
                Logger.Instance.LogException(ex, "백그라운드 스레드(복구 불가)");
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            Logger.Instance.LogException(args.Exception, "Task(미관찰)");
            // Marks the exception as handled after logging, so the runtime does not escalate it.
            args.SetObserved();
        };

        Logger.Instance.Info("프로그램 시작");

        if (사용기한.지났나)
        {
            Logger.Instance.Info($"사용 기한이 지나 종료합니다 (기한 {사용기한.끝날:yyyy-MM-dd})");
            MessageBox.Show(사용기한.막힌안내, "세모네모 라벨",
                MessageBoxButton.OK, MessageBoxImage.Stop);
            // The Exit event still fires, so OnExit logs the shutdown.
            Shutdown();
        }
    }

    private void UI스레드예외_처리(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
    {
        Logger.Instance.LogException(args.Exception, "UI 스레드");

        MessageBox.Show(
            $"오류가 발생했습니다.\n\n{args.Exception.Message}\n\n" +
            $"자세한 내용은 로그 파일에 저장되었습니다.\n({Logger.로그폴더})",
            "오류",
            MessageBoxButton.OK,
            MessageBoxImage.Error
        );

        // Marking it handled keeps the app running after the message box instead of terminating.
        args.Handled = true;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Logger.Instance.Info("프로그램 종료");
        base.OnExit(e);
    }
}
