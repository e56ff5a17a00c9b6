using Microsoft.VisualBasic.Devices;

namespace DALVIMEX.My
{
	/// <summary>
	/// Visual Basic's My.MyProject, which the VB compiler writes for a VB project. Only the member
	/// that WriteLog calls: Computer, one Microsoft.VisualBasic.Devices.Computer for the whole run.
	/// </summary>
	internal static class MyProject
	{
		private static readonly Computer m_Computer = new Computer();

		internal static Computer Computer
		{
			get
			{
				return m_Computer;
			}
		}
	}
}
