namespace WELVOLIA.Common
{
}
