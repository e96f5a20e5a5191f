/* Stand-in for the licence library that the plug-in imports (LicenceTokenFenlatec.dll). The licence
   server is not on these machines: this stand-in always refuses. */
int ValidateLicenceC(int *lic)
{
    *lic = 0;
    return 0;
}
