namespace BriteDex.Controls
{
    /// <summary>
    /// Enum AppleSignInButtonStyle
    /// </summary>
    public enum AppleSignInButtonStyle
    {
        /// <summary>
        /// The black
        /// </summary>
        Black,
        /// <summary>
        /// The white
        /// </summary>
        White,
        /// <summary>
        /// The white outline
        /// </summary>
        WhiteOutline
    }
}
