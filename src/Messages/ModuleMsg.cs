/*
 * Defines the error messages of the module, each a BaseMessage subclass whose constructor sets the
 * module name, the main and sub module numbers, an OK dialog and a message code. The codes run
 * from 1 to 11, one per class, so a message is identified by its code within the module. Every
 * message is Error severity except the missing value-access service, which is Fatal. Names given
 * to a constructor are added as parameters in argument order.
 */
using torneTec.Common.MessageHandler;


namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ.Messages
{
/// <summary>
/// Code 1; the platform name is its only parameter.
/// </summary>
public class IDS_ADD_MONITORING_FAILED : BaseMessage
{
  public IDS_ADD_MONITORING_FAILED(string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 1;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(PlatformName);
	}
}
/// <summary>
/// Code 2, the removal counterpart of code 1.
/// </summary>
public class IDS_REM_MONITORING_FAILED : BaseMessage
{
  public IDS_REM_MONITORING_FAILED(string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 2;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(PlatformName);
	}
}
/// <summary>
/// Codes 3 and 4 cover starting and stopping monitoring, each with the platform name.
/// </summary>
public class IDS_START_MONITORING_FAILED : BaseMessage
{
  public IDS_START_MONITORING_FAILED(string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 3;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(PlatformName);
	}
}
public class IDS_STOP_MONITORING_FAILED : BaseMessage
{
  public IDS_STOP_MONITORING_FAILED(string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 4;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(PlatformName);
	}
}
/// <summary>
/// Code 5; Fatal severity and no parameters, unlike every other message here.
/// </summary>
public class IDS_VALUE_ACCESS_SERVICE_NOT_FOUND : BaseMessage
{
  public IDS_VALUE_ACCESS_SERVICE_NOT_FOUND()
		: base(Severity.Fatal)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 5;
    this.DialogFormat = DialogFormat.OK;


    
	}
}
/// <summary>
/// Codes 6 to 9 mirror codes 1 to 4 for replay: add, remove, start and stop, each carrying the
/// platform name.
/// </summary>
public class IDS_ADD_REPLAY_FAILED : BaseMessage
{
  public IDS_ADD_REPLAY_FAILED(string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 6;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(PlatformName);
	}
}
public class IDS_REM_REPLAY_FAILED : BaseMessage
{
  public IDS_REM_REPLAY_FAILED(string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 7;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(PlatformName);
	}
}
public class IDS_START_REPLAY_FAILED : BaseMessage
{
  public IDS_START_REPLAY_FAILED(string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 8;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(PlatformName);
	}
}
public class IDS_STOP_REPLAY_FAILED : BaseMessage
{
  public IDS_STOP_REPLAY_FAILED(string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 9;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(PlatformName);
	}
}
/// <summary>
/// Code 10; the log file name is added first and the platform name second.
/// </summary>
public class IDS_OPEN_LOGFILE_FOR_REPLAY_FAILED : BaseMessage
{
  public IDS_OPEN_LOGFILE_FOR_REPLAY_FAILED(string LogfileName, string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 10;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(LogfileName);
    this.AddParameter(PlatformName);
	}
}
/// <summary>
/// Code 11; it takes the same two parameters in the same order as code 10.
/// </summary>
public class IDS_READ_FRAMES_FOR_REPLAY_FAILED : BaseMessage
{
  public IDS_READ_FRAMES_FOR_REPLAY_FAILED(string LogfileName, string PlatformName)
		: base(Severity.Error)
	{
		this.ModuleName = "BusNavigatorMonitoringDAQ";
    this.MainModuleNumber = 71;
    this.SubModuleNumber = 530;
    this.MessageCode = 11;
    this.DialogFormat = DialogFormat.OK;


    this.AddParameter(LogfileName);
    this.AddParameter(PlatformName);
	}
}

}
