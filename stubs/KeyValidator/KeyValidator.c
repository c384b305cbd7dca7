/* Stand-in for the maker's native licence validator (KeyValidator_64bit.dll).
   It never accepts a key: every buffer is refused. */
int IsValidLicenseKey(const unsigned char *buffer)
{
    (void)buffer;
    return 0;
}
