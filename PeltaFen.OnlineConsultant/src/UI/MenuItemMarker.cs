/*
 * Holds one arbitrary Tag object, which is null until a caller sets it.
 */
namespace PeltaFen.OnlineConsultant.UI
{
  class MenuItemMarker
  {
    public MenuItemMarker()
    {
      Tag = null;
    }

    public object Tag { get; set; }
  }
}
