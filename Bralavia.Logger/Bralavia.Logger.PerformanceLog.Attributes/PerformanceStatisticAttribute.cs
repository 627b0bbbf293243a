using System;

namespace Bralavia.Logger.PerformanceLog.Attributes
{
  // PerformanceStatisticAttribute: names the performance statistic a method is counted under.
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
  public class PerformanceStatisticAttribute : Attribute
  {
    // The statistic's name.
    public String Name { get; private set; }

    public PerformanceStatisticAttribute(String Name)
    {
      this.Name = Name;
    } // PerformanceStatisticAttribute
  } // PerformanceStatisticAttribute
}
