// Namespaces of WELVOLIA.Common that the voucher code names in using directives but from which it
// takes no type. Declared here so the using directives resolve.

namespace WELVOLIA.Common.PrintCommon
{
}

namespace WELVOLIA.Common.VoucherBusiness
{
}

namespace WELVOLIA.Common.VoucherBusinessLogic.Dtos
{
}

namespace WELVOLIA.CommonA.Vouchers.VoucherSpecificLogic
{
}
namespace WELVOLIA.Common.CT
{
}
