namespace ComercioModule
{
    /// <summary>
    /// Interface that is a prototype of algorithms
	/// that a company can use.
    /// </summary>
    internal interface IMakingAction
    {
        /// <summary>
        /// It represent that a company begin to use.
        /// </summary>
		/// <returns> "true" when a company activates. 
		/// "false" when deactivates. </returns>
        bool Activate();
    }
}
