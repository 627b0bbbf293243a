/*
 * Flags for one bucket: whether it can be disabled, which GUI and cashier add, subtract or set
 * actions apply, where it shows, and its profile.
 */
namespace WELVOLIA.Common
{
  public class Bucket_Properties
  {
    public bool can_disable;
    public bool gui_can_add;
    public bool gui_can_sub;
    public bool gui_can_set;
    public bool cashier_can_add;
    public bool cashier_can_sub;
    public bool cashier_can_set;
    public bool visible_sellevan_enabled;
    public bool visible_promobox_enabled;
    public bool gui_expiration_can_enabled;
    public BucketProfile bucket_profile;
  }
}
