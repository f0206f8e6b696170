namespace Intel.DSA.CrossCommonCore.Rules.Enums {
    /// <summary>
    /// Settings value that the installer's settings reader does not support.
    /// </summary>
    public enum UserLanguage {
    }
}
