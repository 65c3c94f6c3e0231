/*
 * Holds one static check that classifies a ResponseStatus as success or failure from its numeric
 * value.
 */
namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Common class utilities for all response types.
    /// </summary>
    public class CommonTypesUtil
    {
        /// <summary>
        /// Returns whether the status of a given response indicates a success.
        /// </summary>
        /// <param name="status">Status code</param>
        /// <returns>`true` if the status indicates a success; `false` otherwise.</returns>
        public static bool StatusIsSuccess(ResponseStatus status) {
            // Only values above zero count as success, and zero or any negative code counts as
            // failure.
            return (int)status > 0;
        }
    }
}
