using System;
using System.ComponentModel;
using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    //
    // This component represents a data store that receives
    // update for a particular type of data container. The
    // component is obtained from a master security component
    // and in turn obtains references for all defined data
    // containers.
    //
    // All data is stored in a data container `locally' in 
    // local address space of the application.
    //
    /// <summary>
    /// A generic datastore that is capable of reading and writing data with dynamic ownership
    /// </summary>
    public interface IDataStore : IComponent
    {
        /// <summary>
        /// Retrieves segment of the stored data based on the conditions specified in the passed CSV command
        /// </summary>
        /// <param name="strParams">Command that includes search criteria</param>
        /// <returns>String representation of retrieved data in CSV format</returns>
        string SelectData(string strParams);
        /// <summary>
        /// Inserts one or more objects in the associated data store container per the command supplied in the CSV string
        /// </summary>
        /// <param name="strParams">Command that includes objects to be stored</param>
        /// <returns>Status of the command execution</returns>
        uint InsertData(string strParams);
        /// <summary>
        /// Modifies already stored objects in the associated data store container per the command supplied in the CSV string
        /// </summary>
        /// <param name="strParams">Command that includes objects to be modified</param>
        /// <returns>Status of the command execution</returns>
        uint UpdateData(string strParams);
        /// <summary>
        /// Removes objects from the associated data store container per the search criteria in the CSV command
        /// </summary>
        /// <param name="strParams">CSV command to instruct removing of objects from the data store container</param>
        /// <returns>Status of the command execution</returns>
        uint DeleteData(string strParams);
    }
}
