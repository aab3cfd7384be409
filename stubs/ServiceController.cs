// Stand-in for System.ServiceProcess.ServiceController, compiled only where the OS isn't Windows:
// the print spooler is a Windows service these machines lack. The service starts Stopped and
// Start() makes it Running at once.
namespace System.ServiceProcess
{
  public enum ServiceControllerStatus
  {
    Stopped = 1,
    Running = 4
  }

  public class ServiceController
  {
    public ServiceController(string name)
    {
    }

    public ServiceControllerStatus Status { get; private set; } = ServiceControllerStatus.Stopped;

    public void Start()
    {
      Status = ServiceControllerStatus.Running;
    }

    public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
    {
    }
  }
}
