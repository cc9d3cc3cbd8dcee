// Namespaces that files import but take nothing from.
namespace BaseModel.Utilities
{
}

namespace BaseModel.JSONUtility
{
}

namespace Drill
{
}

namespace AppUtils
{
}
