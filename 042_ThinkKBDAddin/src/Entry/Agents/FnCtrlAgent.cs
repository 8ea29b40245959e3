namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// Reports whether the Fn and Ctrl keys are swapped; location is left unchanged on failure.
    /// </summary>
    internal class FnCtrlAgent
    {
        /// <summary>
        /// Get the location information of Fn and Ctrl.
        /// </summary>
        /// <param name="location">Null</param>
        /// <returns> TRUE - successful; FALSE - failed</returns>
        public bool GetFnKeyLocation(ref bool location)
        {
            bool result = false;
            BaseUtilityAgent baseUtilityAgent = new BaseUtilityAgent();

            bool isExchanged = false;
            if (baseUtilityAgent.GetFnKeyLocation(ref isExchanged))
            {
                location = isExchanged;
                result = true;
            }

            return result;
        }
    }
}
