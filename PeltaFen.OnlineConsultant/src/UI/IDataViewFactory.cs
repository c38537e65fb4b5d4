using System.Windows.Documents;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.UI
{
    /// <summary>
    ///   Provides functionality for creation of a UI element containing 
    ///   specific data container information.
    /// </summary>
    public interface IDataViewFactory
    {
        /// <summary>
        ///   Creates a UI element displaying specified data container information.
        /// </summary>
        /// <param name="data">Data container information</param>
        /// <returns>UI element containing data container information.</returns>
        TextElement CreateView(EntityContainer data);
    }
}
