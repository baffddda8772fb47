namespace Seldara.LVDR.SocketInterface {
  /// <summary>
  /// The client's command numbers (the wire protocol): DSClientInterface's table in its order, from 1.
  /// </summary>
  public enum dsclient_commands {
    checkToolStatus = 1, checkVersion, createBackupGroup, addToBackupGroup, startBackup, getStatus,
    setCredentials, syncLicense, editBackupGroupItem, removeBackupGroupItem, removeBackupGroup, checkPtoV,
    addPhysicalMachine, removePhysicalMachine, GetLogMessage, stopBackup, addToPhysicalGroup, editBackupGroup,
    getVCenters, syncDBSet, syncDBSetItem, EndSync, getPhysicalHostDetails, setConverterCredentials,
    getConverterCredentials, StartSync
  }
}
