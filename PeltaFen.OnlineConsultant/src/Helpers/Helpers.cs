/*
 * Two small WPF helpers. One pulls a property's name out of a lambda such as () => Title. The
 * other decides whether a saved window rectangle can be restored. The window check only matters
 * for manual placement: for any other startup mode WPF places the window itself, so the check
 * always passes.
 */
using System;
using System.Windows;
using System.Linq.Expressions;
using System.Windows.Interop;
using System.Reflection;

namespace PeltaFen.OnlineConsultant.Helpers
{
    class PropertyNameExtractor
    {
        /// <summary>
        /// Accepts only a lambda whose body is a property access, so () =&gt; Name yields "Name",
        /// while () =&gt; someField or () =&gt; a + b throws ArgumentException.
        /// </summary>
        protected static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null) { throw new ArgumentNullException("propertyExpression"); }
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null) { throw new ArgumentException("Invalid argument", "propertyExpression"); }
            var property = memberExpression.Member as PropertyInfo;
            if (property == null) { throw new ArgumentException("Argument is not a property", "propertyExpression"); }
            return property.Name;
        }
    }
    /// <summary>
    /// разработано в соответствии с рекомендациями http://msdn.microsoft.com/en-us/library/system.windows.window.left.aspx
    /// </summary>
    class WindowLocationHelper
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public WindowStartupLocation StartupLocation { get; set; }
        /// <summary>
        /// 1. If the StartupLocation property is set to WindowStartupLocation.Manual, then the window restores to its previous size and position.              
        /// 2. If the StartupLocation property is not set to WindowStartupLocation.Manual, then the window appears according to the value of the StartupLocation property.
        /// </summary>
        public bool WindowIsVisibleOnScreen()
        {
            if (StartupLocation != WindowStartupLocation.Manual) { return true; }
            try
            {
                Rect rect = new Rect(this.X, this.Y, this.Width, this.Height);
                // The virtual screen spans every monitor, so a window saved on a second monitor
                // still passes while that monitor is attached.
                Rect desktop = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
                // The window needs a positive size and must touch or overlap the desktop; one
                // saved at X = -5000 returns false, and a negative Width or Height makes the Rect
                // constructor throw, which the catch turns into false.
                return !rect.IsEmpty && rect.Width > 0 && rect.Height > 0 && desktop.IntersectsWith(rect);
            }
            catch { return false; } 
        }
    }
}
