/*
 * Hosts one JallelixService instance under the Windows service control manager.
 */
using System.ServiceProcess;

namespace GalviNor
{
	static class Program
	{
		static void Main()
		{
			ServiceBase[] ServicesToRun = new ServiceBase[]
			{
					new JallelixService()
			};
			ServiceBase.Run(ServicesToRun);
		}
	}
}
