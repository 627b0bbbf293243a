/*
 * Plain record of one bucket row: id, display name and expiration settings.
 */
namespace WELVOLIA.Common
{
    public class Bucket_Data
    {
        public long Id;
        public string Name;
        public int ExpirationDays;
        public string ExpirationDate;
    }
}
