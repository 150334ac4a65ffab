/*
 * Converts a Gregorian date into Chinese lunar calendar text: the stem-branch year name, the month
 * name (marked when it is a leap month), the day name and the zodiac animal, all returned through
 * the ref strings. It finds the lunar year whose first day falls on or before the date, counts the
 * days since that first day, and walks them through that year's month lengths taken from a
 * per-year string table. Outside 1901–2010, or on any exception, it returns false and leaves the
 * ref strings unchanged.
 */
using System;
namespace CalvaZa.Utility
{
	/// <summary>
	/// 公历转农历
	/// </summary>
	public sealed class Calendar
	{
		public Calendar()
			{
			}

		#region 获取农历日期
		public static bool GetYLDate(DateTime oriDate, ref string YLyear, ref string YLmonth, ref string YLday, ref string YLShuXing)
		{
			try{
				int y = Microsoft.VisualBasic.DateAndTime.Year(oriDate);
				int m = Microsoft.VisualBasic.DateAndTime.Month(oriDate);
				int d = Microsoft.VisualBasic.DateAndTime.Day(oriDate);                 
				// The array is indexed by the Gregorian year itself, so only the slots assigned
				// below hold strings.
				string[] dd = new string[2101]; 

				// The range check uses the Gregorian year; a date early in 1901 can still resolve
				// to the 1900 entry below.
				if(y > 2010 || y < 1901){ return false; }
				//每年一个字符串：前13位依次表示该年各月的大小，闰月紧接在所闰之月后面，"1"为30天，"0"为29天（无闰月时第13位不用）；
				//第14位为闰月所在月份（十六进制，0表示无闰月），末4位为正月初一的公历月日
    
				dd[1900] = "010010110110180131"; dd[1901] = "010010101110000219"; 
				dd[1902] = "101001010111000208"; dd[1903] = "010100100110150129"; 
				dd[1904] = "110100100110000216"; dd[1905] = "110110010101000204"; 
				dd[1906] = "011010101010140125"; dd[1907] = "010101101010000213"; 
				dd[1908] = "100110101101000202"; dd[1909] = "010010101110120122"; 
				dd[1910] = "010010101110000210"; dd[1911] = "101001001101160130"; 
				dd[1912] = "101001001101000218"; dd[1913] = "110100100101000206"; 
				dd[1914] = "110101010100150126"; dd[1915] = "101101010101000214"; 
				dd[1916] = "010101101010000204"; dd[1917] = "100101101101020123"; 
				dd[1918] = "100101011011000211"; dd[1919] = "010010011011170201"; 
				dd[1920] = "010010011011000220"; dd[1921] = "101001001011000208"; 
				dd[1922] = "101100100101150128"; dd[1923] = "011010100101000216"; 
				dd[1924] = "011011010100000205"; dd[1925] = "101011011010140124"; 
				dd[1926] = "001010110110000213"; dd[1927] = "100101010111000202"; 
				dd[1928] = "010010010111120123"; dd[1929] = "010010010111000210"; 
				dd[1930] = "011001001011060130"; dd[1931] = "110101001010000217"; 
				dd[1932] = "111010100101000206"; dd[1933] = "011011010100150126"; 
				dd[1934] = "010110101101000214"; dd[1935] = "001010110110000204"; 
				dd[1936] = "100100110111030124"; dd[1937] = "100100101110000211"; 
				dd[1938] = "110010010110170131"; dd[1939] = "110010010101000219"; 
				dd[1940] = "110101001010000208"; dd[1941] = "110110100101060127"; 
				dd[1942] = "101101010101000215"; dd[1943] = "010101101010000205"; 
				dd[1944] = "101010101101140125"; dd[1945] = "001001011101000213"; 
				dd[1946] = "100100101101000202"; dd[1947] = "110010010101120122"; 
				dd[1948] = "101010010101000210"; dd[1949] = "101101001010170129"; 
				dd[1950] = "011011001010000217"; dd[1951] = "101101010101000206"; 
				dd[1952] = "010101011010150127"; dd[1953] = "010011011010000214"; 
				dd[1954] = "101001011011000203"; dd[1955] = "010100101011130124"; 
				dd[1956] = "010100101011000212"; dd[1957] = "101010010101080131"; 
				dd[1958] = "111010010101000218"; dd[1959] = "011010101010000208"; 
				dd[1960] = "101011010101060128"; dd[1961] = "101010110101000215"; 
				dd[1962] = "010010110110000205"; dd[1963] = "101001010111040125"; 
				dd[1964] = "101001010111000213"; dd[1965] = "010100100110000202"; 
				dd[1966] = "111010010011030121"; dd[1967] = "110110010101000209"; 
				dd[1968] = "010110101010170130"; dd[1969] = "010101101010000217"; 
				dd[1970] = "100101101101000206"; dd[1971] = "010010101110150127"; 
				dd[1972] = "010010101101000215"; dd[1973] = "101001001101000203"; 
				dd[1974] = "110100100110140123"; dd[1975] = "110100100101000211"; 
				dd[1976] = "110101010010180131"; dd[1977] = "101101010100000218"; 
				dd[1978] = "101101101010000207"; dd[1979] = "100101101101060128"; 
				dd[1980] = "100101011011000216"; dd[1981] = "010010011011000205"; 
				dd[1982] = "101001001011140125"; dd[1983] = "101001001011000213"; 
				dd[1984] = "1011001001011A0202";dd[1985] = "011010100101000220"; 
				dd[1986] = "011011010100000209"; dd[1987] = "101011011010060129"; 
				dd[1988] = "101010110110000217"; dd[1989] = "100100110111000206"; 
				dd[1990] = "010010010111150127"; dd[1991] = "010010010111000215"; 
				dd[1992] = "011001001011000204"; dd[1993] = "011010100101030123"; 
				dd[1994] = "111010100101000210"; dd[1995] = "011010110010180131"; 
				dd[1996] = "010110101100000219"; dd[1997] = "101010110110000207"; 
				dd[1998] = "100100110110150128"; dd[1999] = "100100101110000216"; 
				dd[2000] = "110010010110000205"; dd[2001] = "110101001010140124"; 
				dd[2002] = "110101001010000212"; dd[2003] = "110110100101000201"; 
				dd[2004] = "010110101010120122"; dd[2005] = "010101101010000209"; 
				dd[2006] = "101010101101170129"; dd[2007] = "001001011101000218"; 
				dd[2008] = "100100101101000207"; dd[2009] = "110010010101150126"; 
				dd[2010] = "101010010101000214"; dd[2011] = "101101001010000214"; 

				//--------------找到日期所在的农历年，并求出距该年正月初一的天数------
				int dayDiff = 0;
				// The search walks back from the date's own year. For example, a January date
				// earlier than that year's first lunar day gives a negative dayDiff, so the
				// previous year is taken; y then becomes the lunar year used for every name below.
				for (int i=y; i>=1900; i--){
					string firstMonth = dd[i].Substring(14,2);
					string firstDay = dd[i].Substring(16,2);
					DateTime tt1 = Microsoft.VisualBasic.DateAndTime.DateSerial(i, int.Parse(firstMonth), int.Parse(firstDay));
					DateTime tt2 = Microsoft.VisualBasic.DateAndTime.DateSerial(y, m, d);
					dayDiff = (int)Microsoft.VisualBasic.DateAndTime.DateDiff("d",tt1,tt2,Microsoft.VisualBasic.FirstDayOfWeek.Sunday,Microsoft.VisualBasic.FirstWeekOfYear.System);   
					if (dayDiff >= 0){
						y = i;
						break;
					}
				}

				string yearInfo = dd[y];
				// days starts at 1 because dayDiff 0 is the first day of the first month; mc is
				// the lunar month number and pos the index of the month-length digit in use.
				int days=1, mc = 1, day, pos = 0;
				bool leap = false;

				//--------------从正月初一逐日推算农历月、日及是否闰月------------
				for (int l=1; l<=dayDiff; l++){
					days = days + 1;
					day = int.Parse(yearInfo.Substring(pos, 1));
					// A month ends when days reaches 30 plus its digit: 30 days when the digit is
					// "1", 29 when it is "0". pos counts the months already ended, so the digits
					// are read in month order, the leap month in its place.
					if(days == 30 + day){
						// When the month that just ended matches the leap digit (read as
						// hexadecimal), the next month is its leap copy with the same number. For
						// example, with a leap digit of 4, the end of month 4 sets leap and keeps
						// mc at 4, and the end of the leap month clears leap and moves mc to 5. A
						// digit of 0 never matches because mc starts at 1.
						if (!leap && mc == Microsoft.VisualBasic.Conversion.Val("&H" + yearInfo.Substring(13,1))){
							leap =true;
						} else {
							leap = false;
							mc = mc + 1;
						}
						days = 1;
						pos = pos + 1;
					}     
				}     

				const string dx = "初一初二初三初四初五初六初七初八初九初十十一十二十三"+
					"十四十五十六十七十八十九二十廿一廿二廿三廿四廿五廿六廿七廿八廿九三十";
				// Each day name is two characters, so day N starts at offset (N-1)*2; for example,
				// day 15 is read from offset 28.
				string day2 =dx.Substring((days-1)*2, 2);
				// The twelve month characters are indexed by mc-1; for a leap month the leap
				// prefix is added further down.
				string month2 = "正二三四五六七八九十寒腊".Substring(mc-1, 1) + "月";
				Microsoft.VisualBasic.DateAndTime.DateSerial(y, mc, days);

				const string gan = "甲乙丙丁戊己庚辛壬癸";
				const string zhi = "子丑寅卯辰巳午未申酉戌亥";

				string[] gz = new string[60];
				for(int i=0; i<=59; i++){
					gz[i] = gan.Substring(i % 10,1) + zhi.Substring(i % 12,1);
				}

				// The 60 stem-branch pairs are built by stepping both lists together, and (y-4)%60
				// selects one. For example, 1984 gives 1980%60 = 0, the first pair.
				string year2 = gz[(y - 4) % 60];
				const string dd2 = "鼠牛虎兔龙蛇马羊猴鸡狗猪";	//生肖
				// The zodiac animal uses the same offset modulo 12; for example, 1984 gives index
				// 0, the first animal.
				string shuxing = dd2.Substring((y - 4) % 12, 1);
				//----------------- '闰月----------------
				if (leap) month2 = "闰" + month2;
				YLyear = year2;
				YLmonth = month2;
				YLday = day2;
				YLShuXing = shuxing;
				return true;
			}
			catch{}

			// Reached only when the catch swallowed an exception, so failures give no further
			// detail.
			return false;
		}
		#endregion
	
	}
}
