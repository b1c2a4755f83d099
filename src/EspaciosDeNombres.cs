// Espacios de nombres que solo se importan (using); no tienen tipos.
namespace TallaRen.Common { }
namespace TallaRen.MasterData { }
namespace TallaRen.Network { }
namespace TallaRen.Network.Controllers { }
namespace TallaRen.Network.Data { }
