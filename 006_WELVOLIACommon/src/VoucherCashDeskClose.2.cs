using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.Common.PrintCommon;

namespace WELVOLIA.Common
{
}
