/*
 * Contract for scheduled report e-mail: start, then create, disable and query timers per setting.
 */
using ProtectorNet.Db;
using System.Threading.Tasks;

namespace ProtectorNet.Reports
{
	public interface IReportTimerServer
	{
		Task Start();
		Task InitiateTimer(ReportEmailSetting settings, MainDatabaseContext db);
		Task DisableTimer(ReportEmailSetting settings);
		double? TimerTicks(string identifier);
	}
}
