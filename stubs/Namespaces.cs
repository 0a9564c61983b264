// Stand-ins for namespaces of the host, the drivers and the module that the sources import and use
// nothing from. Compiled into src (see src/MxgSelfTest.csproj).
namespace Agilent.CalTest.Instrument.Drivers { }
namespace Agilent.CalTest.Instruments { }
namespace Agilent.CalTest.Common.Definitions { }
namespace Agilent.CalTest.MeasurementDrivers.SS.Interfaces { }
namespace Agilent.CalTest.MeasurementDrivers.SS.Definitions { }
namespace Agilent.CalTest.MeasurementDrivers.SS.Exceptions { }
namespace Agilent.CalTest.ModuleCommon.Data { }
namespace Agilent.CalTest.ModuleCommon.Logging { }
namespace Agilent.CalTest.ModuleCommon.TableXsdConstants { }
namespace Agilent.CalTest.ModuleCommon.Interfaces { }
namespace Agilent.CalTest.Modules.MxgSelfTest.Resources { }
namespace Agilent.TMFramework.Measurement.Interfaces { }
