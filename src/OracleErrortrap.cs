namespace OracleErrortrap
{
    public static class oraerror
    {
        /// <summary>
        /// Puts the database error text into loLdcommon.gcErrormessage.
        /// </summary>
        public static void Oraclegenericerror(string tcErrormessage, Ldcommon.ldclasslibrary loLdcommon)
        {
            loLdcommon.gcErrormessage = tcErrormessage;
        }
    }
}
