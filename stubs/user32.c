/* Stand-in for the Windows function MapVirtualKeyA of user32, which Mono has not, so that the
   control runs under Mono. Only map type 2 is served: the unshifted character that a US keyboard
   gives for the virtual-key code, or 0 for a key with no character. */

int MapVirtualKeyA(int wCode, int wMapType)
{
	static const char punct[] = ";=,-./`";
	static const char brackets[] = "[\\]'";
	static const char keypad[] = "*+\0-./";

	if (wMapType != 2)
	{
		return 0;
	}
	if (wCode == 0x20 || (wCode >= '0' && wCode <= '9') || (wCode >= 'A' && wCode <= 'Z'))
	{
		return wCode;
	}
	if (wCode >= 0x60 && wCode <= 0x69)
	{
		return '0' + wCode - 0x60;
	}
	if (wCode >= 0x6A && wCode <= 0x6F)
	{
		return keypad[wCode - 0x6A];
	}
	if (wCode >= 0xBA && wCode <= 0xC0)
	{
		return punct[wCode - 0xBA];
	}
	if (wCode >= 0xDB && wCode <= 0xDE)
	{
		return brackets[wCode - 0xDB];
	}
	return 0;
}
