namespace ConverterApi {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedUnableToOpenTargetEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedBootrunSetupErrorEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedErrorCreatingDeploymentFileEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedMissingParamEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedFileAccessErrorEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedNicConfigurationEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedOnlyIpOrSubnetMaskSetEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedBothWorkgroupAndDomainSetEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedAlwaysGenerateSidOnLonghornEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedEncryptionNotSupportedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedOptionValueNotSupportedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedOptionNotSupportedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedOptionRequiredEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedInvalidSysprepFilesEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedErrorDownloadingFileEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedNoWindowsDirectoryEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedUnsupportedGuestOsVersionEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedNoPermissionsEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationFailedNoTargetEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationCanceledEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationCompletedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationDeployingSysprepFilesEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationInstallingVMwareToolsEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationCreatingDeploymentFileEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationSetDefaultWorkgroupEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationCheckingSysprepFilesEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationStartingGuestOsCustomizationEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationNoActionRequiredEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationRemovingSystemRestoreCompletedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationStartingRemovingSystemRestoreEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationConnectingToTargetVmEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationFailedUnableToOpenTargetEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationFailedUnableToLoadReconfigurationDatastoreEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationFailedHotfixErrorEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationFailedVstor2NotRunningEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationFailedNoPermissionsEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationFailedNoWindowsDirectoryEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationFailedNoTargetEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationCanceledEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationCompletedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationSkippedNoSystemVolumeEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationApplyingReconfigurations : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationProcessingReconfigurationDatastore : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigurationStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeBlockLevelCloningBitmapsIncompatibleEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeBlockLevelCloningNoBitmapsActiveEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeBlockLevelCloningBitmapMergeFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeBlockLevelCloningBitmapDeleteFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeCloningEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeCloningFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeCloningFailedSourceIsLargerEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeCloningFailedNoFileLevelCloningForP2VMotionEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeCloningFailedNoFileLevelCloningEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeCloningCanceledEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeCloningCompletedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeFileLevelCloningSkippedFileEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeFileLevelCloningSkippedFileLockedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeFileLevelCloningSkippedFileBadBlockEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeBlockLevelCloningBadBlockEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeFileLevelCloningNetworkThrottlingEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeCloningStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeBlockLevelCloningSynchronizationStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeBlockLevelCloningStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVolumeFileLevelCloningStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStoppingServicesEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStoppingSingleServiceFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStoppingServicesFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStoppingServicesCanceledEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStoppingServicesCompletedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStoppingServicesStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterSourceSnapshottingEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterSourceSnapshottingCompletedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterSourceSnapshottingStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUpdateBootSectorsDiskInfoFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUpdatingBootSectorsEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUpdateBcdNotNeededEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUpdateBcdFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUpdatingBcdEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUpdateBootIniNotNeededEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUpdateBootIniFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUpdatingBootIniEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPreserveDriveLettersFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPreserveDriveLettersNotNeededEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPreservingDriveLettersEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterConnectingToHelperVmServerFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterConnectedToHelperVmServerEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterConnectingToHelperVmServerEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterObtainHelperVmIpFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterWaitingForHelperVmFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterWaitingForHelperVmEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterConnectingLiveIsoEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VUserScriptFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VUserScriptCompletedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VUserScriptStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VCreateEfiBootEntryFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VCreateEfiBootEntryEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VNetworkPatchingFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VNetworkPatchingEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VInitrdPatchingEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VFstabPatchingEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VGrubPatchingEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VReconfigureFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VReconfiguredEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VReconfiguringEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VVolumeCloneEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VVolumeCloneFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VVolumeClonedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VVolumeCloningEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VDiskFormatFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VDiskFormattingEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VDiskPartitionFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUnixP2VDiskPartitioningEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCloningFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVmEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPowerOnEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPowerOnFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPoweredOnEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPoweringOnHelperVmEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPoweringOnEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterFileCloneEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterFileCloneFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterFileClonedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterFileCloningEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterDiskCloneEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterDiskCloneFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterDiskClonedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterDiskCloningEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVmParseFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterSourceVmParsingFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterTargetVmParsingFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterTargetVmRemoveFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVmRemovedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVmCreateFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVmCreatedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterTaskEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterHostEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUninstallAgentFromHostSkippedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUninstallAgentFromHostFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUninstallingAgentFromHostEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterShutdownSourceMachineSkippedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterShutdownSourceMachineFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterShutdownSourceMachineEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterRebootingAgentMachineEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterInstallingAgentOnHostEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterHostConnectNoPermissionEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterHostConnectFailedAuthenticationEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterHostConnectFailedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterHostDisconnectedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterHostConnectedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterSessionEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterSessionTerminatedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUserNoPermissionEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUserAlreadyAuthenticatedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUserFailedAuthenticationEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUserLogoutEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUserLoginEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterServerStartedEvent : ConverterEvent { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterGeneralEvent : ConverterEvent { }
}
