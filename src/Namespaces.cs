// Namespaces that client files import; nothing in them is used.
namespace StringExtension { }
namespace SpriteInfo { }
namespace WestPath { }
namespace Core { }
namespace WestDataModel { }
namespace WestModel.Battle { }
namespace WestModel.Definitions { }
