/*
 * Maps the columns of a Money 97 currency row (an embedded alphabetic code, a numeric ID, a
 * display name and a locale ID) to a three-letter currency code. Resolve tries them in a fixed
 * order and returns the first hit, or null when none of them yields a code. Three static tables
 * hold the lookups. They are filled once when the type is first used and are only read after that.
 * The private helpers turn raw column text into a checked upper-case code or a folded name key. No
 * call order or setup is needed before calling Resolve.
 */
namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// Resolve a Money 97 <c>Cur.ISOCode</c> value to a clean 3-letter ISO 4217
/// code by combining:
///  1. the embedded ISOCode column,
///  2. the ISOID column (numeric ISO 4217 ID),
///  3. the Name column, folded to lower-case words without accents and
///     looked up exactly in a name dictionary, and
///  4. the LocaleID column.
/// </summary>
/// <remarks>
/// Some currency rows carry no usable alphabetic ISO code, so the numeric ID,
/// the display name (English or German) and finally the locale are consulted
/// before giving up.
/// </remarks>
internal static class Money97CurrencyIso
{
    /// <summary>
    /// Numeric ISO 4217 → 3-letter code. Consulted only when the embedded
    /// ISOCode column does not hold a valid 3-letter code.
    /// </summary>
    private static readonly Dictionary<int, string> IsoByNumericId = new()
    {
        // Current and withdrawn currencies.
        [4] = "AFA",     [8] = "ALL",     [12] = "DZD",    [20] = "ADP",
        [24] = "AOK",    [31] = "AZM",    [32] = "ARS",    [36] = "AUD",
        [40] = "ATS",    [44] = "BSD",    [48] = "BHD",    [50] = "BDT",
        [51] = "AMD",    [52] = "BBD",    [56] = "BEF",    [60] = "BMD",
        [64] = "BTN",    [68] = "BOB",    [70] = "BAD",    [72] = "BWP",
        [76] = "BRB",    [84] = "BZD",    [90] = "SBD",    [96] = "BND",
        [100] = "BGJ",   [104] = "MMK",   [108] = "BIF",   [112] = "BYB",
        [116] = "KHR",   [124] = "CAD",   [132] = "CVE",   [136] = "KYD",
        [144] = "LKR",   [152] = "CLP",   [156] = "CNY",   [170] = "COP",
        [174] = "KMF",   [180] = "ZRN",   [188] = "CRC",   [191] = "HRD",
        [192] = "CUP",   [196] = "CYP",   [200] = "CSK",   [203] = "CZK",
        [208] = "DKK",   [214] = "DOP",   [218] = "ECS",   [222] = "SVC",
        [226] = "GQE",   [230] = "ETB",   [232] = "ERN",   [233] = "EEK",
        [238] = "FKP",   [242] = "FJD",   [246] = "FIM",   [250] = "FRF",
        [262] = "DJF",   [268] = "GEK",   [270] = "GMD",   [276] = "DEM",
        [278] = "DDM",   [280] = "DEM",   [288] = "GHC",   [292] = "GIP",
        [300] = "GRD",   [320] = "GTQ",   [324] = "GNF",   [328] = "GYD",
        [332] = "HTG",   [340] = "HNL",   [344] = "HKD",   [348] = "HUF",
        [352] = "ISK",   [356] = "INR",   [360] = "IDR",   [364] = "IRR",
        [368] = "IQD",   [372] = "IEP",   [376] = "ILS",   [380] = "ITL",
        [388] = "JMD",   [392] = "JPY",   [396] = "XAD",   [398] = "KZT",
        [400] = "JOD",   [404] = "KES",   [408] = "KPW",   [410] = "KRW",
        [414] = "KWD",   [417] = "KGS",   [418] = "LAK",   [422] = "LBP",
        [426] = "LSL",   [428] = "LVL",   [430] = "LRD",   [434] = "LYD",
        [440] = "LTL",   [442] = "LUF",   [446] = "MOP",   [450] = "MGF",
        [454] = "MWK",   [458] = "MYR",   [462] = "MVR",   [466] = "MLF",
        [470] = "MTL",   [478] = "MRO",   [480] = "MUR",   [484] = "MXN",
        [496] = "MNT",   [498] = "MDL",   [504] = "MAD",   [508] = "MZE",
        [512] = "OMR",   [516] = "NAD",   [524] = "NPR",   [528] = "NLG",
        [532] = "XCG",   [533] = "AWG",   [548] = "VUV",   [554] = "NZD",
        [558] = "NIO",   [566] = "NGN",   [578] = "NOK",   [586] = "PKR",
        [590] = "PAB",   [598] = "PGK",   [600] = "PYG",   [604] = "PEN",
        [608] = "PHP",   [616] = "PLZ",   [620] = "PTE",   [624] = "GWE",
        [626] = "TPE",   [634] = "QAR",   [642] = "ROK",   [643] = "RUB",
        [646] = "RWF",   [654] = "SHP",   [678] = "STD",   [682] = "SAR",
        [690] = "SCR",   [694] = "SLL",   [702] = "SGD",   [703] = "SKK",
        [704] = "VND",   [705] = "SIT",   [706] = "SOS",   [710] = "ZAR",
        [716] = "RHD",   [720] = "YDD",   [724] = "ESP",   [728] = "SSP",
        [736] = "SDD",   [740] = "SRG",   [748] = "SZL",   [752] = "SEK",
        [756] = "CHF",   [760] = "SYP",   [762] = "TJR",   [764] = "THB",
        [776] = "TOP",   [780] = "TTD",   [784] = "AED",   [788] = "TND",
        [792] = "TRL",   [795] = "TMM",   [800] = "UGX",   [804] = "UAK",
        [807] = "MKD",   [810] = "RUR",   [818] = "EGP",   [826] = "GBP",
        [834] = "TZS",   [840] = "USD",   [858] = "UYU",   [860] = "UZS",
        [862] = "VEB",   [882] = "WST",   [886] = "YER",   [890] = "YUD",
        [891] = "CSD",   [894] = "ZMK",   [901] = "TWD",
        // Newer currencies, funds, precious metals and special codes.
        [924] = "ZWG",   [925] = "SLE",   [926] = "VED",   [927] = "UYW",
        [928] = "VES",   [929] = "MRU",   [930] = "STN",   [931] = "CUC",
        [932] = "ZWL",   [933] = "BYN",   [934] = "TMT",   [935] = "ZWR",
        [936] = "GHS",   [937] = "VEF",   [938] = "SDG",   [939] = "GHP",
        [940] = "UYI",   [941] = "RSD",   [942] = "ZWN",   [943] = "MZN",
        [944] = "AZN",   [945] = "AYM",   [946] = "RON",   [947] = "CHE",
        [948] = "CHW",   [949] = "TRY",   [950] = "XAF",   [951] = "XCD",
        [952] = "XOF",   [953] = "XPF",   [954] = "XEU",   [955] = "XBA",
        [956] = "XBB",   [957] = "XBC",   [958] = "XBD",   [959] = "XAU",
        [960] = "XDR",   [961] = "XAG",   [962] = "XPT",   [963] = "XTS",
        [964] = "XPD",   [965] = "XUA",   [967] = "ZMW",   [968] = "SRD",
        [969] = "MGA",   [970] = "COU",   [971] = "AFN",   [972] = "TJS",
        [973] = "AOA",   [974] = "BYR",   [975] = "BGN",   [976] = "CDF",
        [977] = "BAM",   [978] = "EUR",   [979] = "MXV",   [980] = "UAH",
        [981] = "GEL",   [982] = "AOR",   [983] = "ECV",   [984] = "BOV",
        [985] = "PLN",   [986] = "BRL",   [987] = "BRR",   [988] = "LUL",
        [989] = "LUC",   [990] = "CLF",   [991] = "ZAL",   [992] = "BEL",
        [993] = "BEC",   [994] = "XSU",   [995] = "ESB",   [996] = "ESA",
        [997] = "USN",   [998] = "USS",   [999] = "XXX",
    };

    /// <summary>
    /// LocaleIDs keyed to the dominant ISO code for that locale. Used as a
    /// last-resort fallback when neither the ISOCode, the ISOID nor the Name
    /// column gives an answer.
    /// </summary>
    private static readonly Dictionary<int, string> IsoByLocaleId = new()
    {
        [1025] = "SAR",   [1028] = "TWD",   [1029] = "CZK",   [1030] = "DKK",
        [1031] = "DEM",   [1032] = "GRD",   [1033] = "USD",   [1034] = "ESP",
        [1035] = "FIM",   [1036] = "FRF",   [1037] = "ILS",   [1038] = "HUF",
        [1040] = "ITL",   [1041] = "JPY",   [1042] = "KRW",   [1043] = "NLG",
        [1044] = "NOK",   [1045] = "PLZ",   [1046] = "BRL",   [1049] = "RUR",
        [1053] = "SEK",   [1054] = "THB",   [1055] = "TRL",   [1078] = "ZAR",
        [1081] = "INR",   [2052] = "CNY",   [2055] = "CHF",   [2057] = "GBP",
        [2058] = "MXP",   [2060] = "BEF",   [2064] = "CHF",   [2067] = "BEF",
        [2068] = "NOK",   [2070] = "PTE",   [3079] = "ATS",   [3081] = "AUD",
        [3082] = "ESP",   [3084] = "CAD",   [4103] = "LUF",   [4105] = "CAD",
        [4108] = "CHF",   [5127] = "CHF",   [5129] = "NZD",   [5132] = "LUF",
        [6153] = "IEP",
    };

    /// <summary>
    /// Folded currency name → ISO code. Keys are lower-case, accent-free and
    /// separated by single spaces (see <see cref="FoldName"/>); English and
    /// German names are both listed.
    /// </summary>
    private static readonly Dictionary<string, string> IsoByName = new(StringComparer.Ordinal)
    {
        ["a account convertible peseta account"] = "ESB",
        ["adb unit of account"] = "XUA",
        ["afghani"] = "AFN",
        ["agyptisches pfund"] = "EGP",
        ["albanian old lek"] = "ALK",
        ["algerian dinar"] = "DZD",
        ["algerischer dinar"] = "DZD",
        ["alte islandische krone"] = "ISJ",
        ["alter albanischer lek"] = "ALK",
        ["alter israelischer schekel"] = "ILR",
        ["alter rumanischer leu"] = "ROL",
        ["alter ugandischer shilling"] = "UGW",
        ["alter uruguayanischer peso"] = "UYN",
        ["alter vietnamescher dong"] = "VNC",
        ["andorran franc"] = "ADF",
        ["andorran peseta"] = "ADP",
        ["andorranische peseta"] = "ADP",
        ["andorrischer franc"] = "ADF",
        ["angola kwanza reajustado"] = "AOR",
        ["angola new kwanza"] = "AON",
        ["angolan new kwanza"] = "AOK",
        ["angolanischer kwanza"] = "AOR",
        ["aquatorialguinea ekwele guineana"] = "GQE",
        ["arab accounting dinar"] = "XAD",
        ["argentine austral"] = "ARA",
        ["argentine peso"] = "ARS",
        ["argentine peso ley"] = "ARL",
        ["argentine peso moneda nacional"] = "ARM",
        ["argentinischer austral"] = "ARA",
        ["argentinischer peso ley"] = "ARL",
        ["argentinischer peso moneda nacional"] = "ARM",
        ["armenian dram"] = "AMD",
        ["armenischer dram"] = "AMD",
        ["aruban florin"] = "AWG",
        ["aruban guilder"] = "AWG",
        ["arubanischer gulden"] = "AWG",
        ["athiopischer birr"] = "ETB",
        ["austral"] = "ARA",
        ["australian dollar"] = "AUD",
        ["australischer dollar"] = "AUD",
        ["austrian schilling"] = "ATS",
        ["austrian shilling"] = "ATS",
        ["azerbaijan manat"] = "AZN",
        ["azerbaijanian manat"] = "AZM",
        ["bahama dollar"] = "BSD",
        ["bahamian dollar"] = "BSD",
        ["bahrain dinar"] = "BHD",
        ["bahraini dinar"] = "BHD",
        ["baht"] = "THB",
        ["balboa"] = "PAB",
        ["barbados dollar"] = "BBD",
        ["belarus rubel"] = "BYB",
        ["belarusian ruble"] = "BYN",
        ["belarussian rouble"] = "BYB",
        ["belarussian ruble"] = "BYR",
        ["belgian franc"] = "BEF",
        ["belgian franc convertible"] = "BEC",
        ["belgian franc financial"] = "BEL",
        ["belgischer franc"] = "BEF",
        ["belgischer franc finanz"] = "BEL",
        ["belgischer franc konvertibel"] = "BEC",
        ["belize dollar"] = "BZD",
        ["bermuda dollar"] = "BMD",
        ["bermudian dollar"] = "BMD",
        ["bolivar fuerte"] = "VEF",
        ["bolivar soberano"] = "VED",
        ["bolivian peso"] = "BOP",
        ["boliviano"] = "BOB",
        ["bolivischer boliviano"] = "BOB",
        ["bolivischer peso"] = "BOP",
        ["bond markets unit european composite unit eurco"] = "XBA",
        ["bond markets unit european monetary unit e m u 6"] = "XBB",
        ["bond markets unit european unit of account 17 e u a 17"] = "XBD",
        ["bond markets unit european unit of account 9 e u a 9"] = "XBC",
        ["bosnia and herzegovina dinar"] = "BAD",
        ["bosnien und herzegowina dinar"] = "BAD",
        ["brasilianischer cruzado"] = "BRC",
        ["brasilianischer cruzado nuovo"] = "BRN",
        ["brasilianischer cruzeiro"] = "BRR",
        ["brasilianischer real"] = "BRL",
        ["brazilian cruzado"] = "BRC",
        ["brazilian cruzeiro real"] = "BRR",
        ["brazilian new cruzado"] = "BRN",
        ["brazilian real"] = "BRL",
        ["british pound"] = "GBP",
        ["brunei dollar"] = "BND",
        ["bulgarian lev"] = "BGN",
        ["bulgarian lev a 52"] = "BGJ",
        ["bulgarian lev a 62"] = "BGK",
        ["bulgarian lev a 99"] = "BGL",
        ["bulgarischer lev"] = "BGN",
        ["bulgarischer lev a 52"] = "BGJ",
        ["bulgarischer lev a 62"] = "BGK",
        ["bulgarischer lev a 99"] = "BGL",
        ["burundi franc"] = "BIF",
        ["cabo verde escudo"] = "CVE",
        ["canadian dollar"] = "CAD",
        ["cape verde escudo"] = "CVE",
        ["caribbean guilder"] = "XCG",
        ["cayman islands dollar"] = "KYD",
        ["cedi"] = "GHC",
        ["cfa franc aquatorial"] = "XAF",
        ["cfa franc bceao"] = "XOF",
        ["cfa franc beac"] = "XAF",
        ["cfa franc west"] = "XOF",
        ["cfp franc"] = "XPF",
        ["chilean peso"] = "CLP",
        ["chilenischer peso"] = "CLP",
        ["chinese peoples bank dollar"] = "CNX",
        ["chinese yuan"] = "CNY",
        ["chinesische dollar"] = "CNX",
        ["code for testing purposes"] = "XTS",
        ["codes specifically reserved for testing purposes"] = "XTS",
        ["colombian peso"] = "COP",
        ["comorian franc"] = "KMF",
        ["comoro franc"] = "KMF",
        ["congolese franc"] = "CDF",
        ["convertible franc"] = "BEC",
        ["convertible mark"] = "BAM",
        ["convertible marks"] = "BAM",
        ["cordoba"] = "NIC",
        ["cordoba oro"] = "NIO",
        ["costa rica colon"] = "CRC",
        ["costa rican colon"] = "CRC",
        ["croatian dinar"] = "HRD",
        ["croatian kuna"] = "HRK",
        ["cruzado"] = "BRC",
        ["cruzeiro"] = "BRB",
        ["cruzeiro real"] = "BRR",
        ["cuban peso"] = "CUP",
        ["cyprus pound"] = "CYP",
        ["czech koruna"] = "CZK",
        ["czechoslovak koruna"] = "CSK",
        ["czechoslovak krona a 53"] = "CSJ",
        ["d mark"] = "DEM",
        ["daenische krone"] = "DKK",
        ["dalasi"] = "GMD",
        ["danische krone"] = "DKK",
        ["danish crown"] = "DKK",
        ["danish krone"] = "DKK",
        ["denar"] = "MKD",
        ["deutsche mark"] = "DEM",
        ["deutschmark"] = "DEM",
        ["dinar"] = "BAD",
        ["djibouti franc"] = "DJF",
        ["dominican peso"] = "DOP",
        ["dominikanischer peso"] = "DOP",
        ["dong"] = "VND",
        ["drachma"] = "GRD",
        ["dutch guilder"] = "NLG",
        ["east caribbean dollar"] = "XCD",
        ["east german mark of the gdr"] = "DDM",
        ["ecu"] = "XEU",
        ["ecuador sucre"] = "ECS",
        ["ecuador unidad de valor constante uvc"] = "ECV",
        ["ecuadorianischer sucre"] = "ECS",
        ["egyptian pound"] = "EGP",
        ["ekwele"] = "GQE",
        ["el salvador colon"] = "SVC",
        ["english pound"] = "GBP",
        ["equatorial guinea ekwele"] = "GQE",
        ["estnische krone"] = "EEK",
        ["ethiopian birr"] = "ETB",
        ["euro"] = "EUR",
        ["europaeischer euro"] = "EUR",
        ["europaische rechnungseinheit 17 e u a 17"] = "XBD",
        ["europaische rechnungseinheit 9 e u a 9"] = "XBC",
        ["europaische wahrungseinheit"] = "XEU",
        ["europaische wahrungseinheit e m u 6"] = "XBB",
        ["european composite unit eurco"] = "XBA",
        ["european currency unit"] = "XEU",
        ["european currency unit e c u"] = "XEU",
        ["european currency unit ecu"] = "XEU",
        ["european monetary unit e m u 6"] = "XBB",
        ["european unit of account 17 e u a 17"] = "XBD",
        ["european unit of account 9 e u a 9"] = "XBC",
        ["falkland islands pound"] = "FKP",
        ["falkland pfund"] = "FKP",
        ["fidschi dollar"] = "FJD",
        ["fiji dollar"] = "FJD",
        ["financial franc"] = "BEL",
        ["financial rand"] = "ZAL",
        ["finnische mark"] = "FIM",
        ["finnish mark"] = "FIM",
        ["finnish markka"] = "FIM",
        ["forint"] = "HUF",
        ["franzoesischer franc"] = "FRF",
        ["franzosischer franc"] = "FRF",
        ["french franc"] = "FRF",
        ["georgian coupon"] = "GEK",
        ["german deutsche mark"] = "DEM",
        ["german mark"] = "DEM",
        ["ghanaischer cedi"] = "GHS",
        ["gibraltar pfund"] = "GIP",
        ["gibraltar pound"] = "GIP",
        ["gold"] = "XAU",
        ["gold franc"] = "XFO",
        ["gourde"] = "HTG",
        ["greek drachma"] = "GRD",
        ["griechische drachme"] = "GRD",
        ["guarani"] = "PYG",
        ["guinea bissau peso"] = "GWP",
        ["guinea escudo"] = "GWE",
        ["guinea franc"] = "GNF",
        ["guinean franc"] = "GNF",
        ["guyana dollar"] = "GYD",
        ["hollaendischer gulden"] = "NLG",
        ["hong kong dollar"] = "HKD",
        ["hongkong dollar"] = "HKD",
        ["hryvnia"] = "UAH",
        ["hrywnja"] = "UAH",
        ["hungarian forint"] = "HUF",
        ["iceland krona"] = "ISK",
        ["iceland old krona"] = "ISJ",
        ["indian rupee"] = "INR",
        ["indische rupie"] = "INR",
        ["inti"] = "PEI",
        ["irakischer dinar"] = "IQD",
        ["iranian rial"] = "IRR",
        ["iranischer rial"] = "IRR",
        ["iraqi dinar"] = "IQD",
        ["irisches pfund"] = "IEP",
        ["irish pound"] = "IEP",
        ["islandische krone"] = "ISK",
        ["israeli old shekel"] = "ILR",
        ["israeli pound"] = "ILP",
        ["israelisches pfund"] = "ILP",
        ["italian lira"] = "ITL",
        ["italian lire"] = "ITL",
        ["italienische lira"] = "ITL",
        ["jamaican dollar"] = "JMD",
        ["jamaikanischer dollar"] = "JMD",
        ["japanese yen"] = "JPY",
        ["japanischer yen"] = "JPY",
        ["jemenitischer dinar"] = "YDD",
        ["jemenitischer rial"] = "YER",
        ["jordanian dinar"] = "JOD",
        ["jordanischer dinar"] = "JOD",
        ["kaiman dollar"] = "KYD",
        ["kanadischer dollar"] = "CAD",
        ["kap verde escudo"] = "CVE",
        ["karbovanet"] = "UAK",
        ["katar rial"] = "QAR",
        ["keine wahrung"] = "XXX",
        ["kenianischer shilling"] = "KES",
        ["kenyan shilling"] = "KES",
        ["kina"] = "PGK",
        ["kip"] = "LAK",
        ["kolumbischer peso"] = "COP",
        ["komoren franc"] = "KMF",
        ["kongo franc"] = "CDF",
        ["konvertible mark"] = "BAM",
        ["koruna"] = "CSK",
        ["kroatischer dinar"] = "HRD",
        ["krona a 53"] = "CSJ",
        ["kroon"] = "EEK",
        ["kubanischer peso"] = "CUP",
        ["kuna"] = "HRK",
        ["kuwait dinar"] = "KWD",
        ["kuwaiti dinar"] = "KWD",
        ["kwacha"] = "MWK",
        ["kwanza"] = "AOA",
        ["kwanza reajustado"] = "AOR",
        ["kyat"] = "MMK",
        ["lari"] = "GEL",
        ["latvian lats"] = "LVL",
        ["latvian ruble"] = "LVR",
        ["lebanese pound"] = "LBP",
        ["lek"] = "ALL",
        ["lempira"] = "HNL",
        ["lesotho maloti"] = "LSM",
        ["lettischer lats"] = "LVL",
        ["lettischer rubel"] = "LVR",
        ["leu a 52"] = "ROK",
        ["lev"] = "BGL",
        ["lev a 52"] = "BGJ",
        ["lev a 62"] = "BGK",
        ["libanesisches pfund"] = "LBP",
        ["liberian dollar"] = "LRD",
        ["liberianischer dollar"] = "LRD",
        ["libyan dinar"] = "LYD",
        ["libyscher dinar"] = "LYD",
        ["lilangeni"] = "SZL",
        ["litauischer litas"] = "LTL",
        ["litauischer talonas"] = "LTT",
        ["lithuanian litas"] = "LTL",
        ["lithuanian talonas"] = "LTT",
        ["loti"] = "LSL",
        ["luxembourg convertible franc"] = "LUC",
        ["luxembourg financial franc"] = "LUL",
        ["luxembourg franc"] = "LUF",
        ["luxemburgischer franc"] = "LUF",
        ["luxemburgischer franc finanz"] = "LUL",
        ["luxemburgischer franc konvertibel"] = "LUC",
        ["madagassischer ariary"] = "MGA",
        ["malagasy ariary"] = "MGA",
        ["malagasy franc"] = "MGF",
        ["malawi kwacha"] = "MWK",
        ["malaysian ringgit"] = "MYR",
        ["malaysischer franc"] = "MGF",
        ["malaysischer ringgit"] = "MYR",
        ["maldive rupee"] = "MVQ",
        ["malediven rupie"] = "MVQ",
        ["mali franc"] = "MLF",
        ["maltese lira"] = "MTL",
        ["maltese pound"] = "MTP",
        ["maltesische lira"] = "MTL",
        ["maltesisches pfund"] = "MTP",
        ["manat"] = "TMM",
        ["mark der ddr"] = "DDM",
        ["markka"] = "FIM",
        ["marokkanischer dirham"] = "MAD",
        ["mauritius rupee"] = "MUR",
        ["mauritius rupie"] = "MUR",
        ["metical"] = "MZN",
        ["mexican peso"] = "MXN",
        ["mexican unidad de inversion udi"] = "MXV",
        ["mexikanische unidad de inversion udi"] = "MXV",
        ["mexikanischer peso"] = "MXN",
        ["moldau leu"] = "MDL",
        ["moldovan leu"] = "MDL",
        ["moroccan dirham"] = "MAD",
        ["mozambikanischer escudo"] = "MZE",
        ["mozambikanischer metical"] = "MZM",
        ["mozambique escudo"] = "MZE",
        ["mvdol"] = "BOV",
        ["naira"] = "NGN",
        ["nakfa"] = "ERN",
        ["namibia dollar"] = "NAD",
        ["nepalese rupee"] = "NPR",
        ["nepalesische rupie"] = "NPR",
        ["netherlands antillean guilder"] = "ANG",
        ["netherlands antillian guilder"] = "ANG",
        ["netherlands guilder"] = "NLG",
        ["neue turkische lira"] = "TRY",
        ["neuer leu"] = "RON",
        ["neuer sol"] = "PEN",
        ["neuer taiwan dollar"] = "TWD",
        ["neuer zaire"] = "ZRN",
        ["neuseeland dollar"] = "NZD",
        ["new cruzado"] = "BRN",
        ["new dinar"] = "YUM",
        ["new israeli sheqel"] = "ILS",
        ["new kwanza"] = "AON",
        ["new leu"] = "RON",
        ["new romanian leu"] = "RON",
        ["new taiwan dollar"] = "TWD",
        ["new turkish lira"] = "TRY",
        ["new yugoslavian dinar"] = "YUD",
        ["new zaire"] = "ZRN",
        ["new zealand dollar"] = "NZD",
        ["ngultrum"] = "BTN",
        ["nicaragischer cordoba oro"] = "NIC",
        ["nicaraguan cordoba"] = "NIC",
        ["niederlaendischer gulden"] = "NLG",
        ["niederlandische antillen gulden"] = "ANG",
        ["niederlandischer gulden"] = "NLG",
        ["no currency"] = "XXX",
        ["nordkoreanischer won"] = "KPW",
        ["north korean won"] = "KPW",
        ["norwegian krone"] = "NOK",
        ["nuevo sol"] = "PEN",
        ["oesterreichischer schilling"] = "ATS",
        ["old dong"] = "VNC",
        ["old krona"] = "ISJ",
        ["old lek"] = "ALK",
        ["old leu"] = "ROL",
        ["old shekel"] = "ILR",
        ["old shilling"] = "UGW",
        ["old turkish lira"] = "TRL",
        ["old uruguay peso"] = "UYN",
        ["old uruguayan peso"] = "UYN",
        ["osterreichischer schilling"] = "ATS",
        ["ostkaribischer dollar"] = "XCD",
        ["osttimoresischer escudo"] = "TLE",
        ["pa anga"] = "TOP",
        ["pakistan rupee"] = "PKR",
        ["pakistanische rupie"] = "PKR",
        ["palladium"] = "XPD",
        ["pataca"] = "MOP",
        ["pathet lao kip"] = "LAJ",
        ["peruanischer inti"] = "PEI",
        ["peruvian inti"] = "PEI",
        ["peso"] = "ARY",
        ["peso argentino"] = "ARP",
        ["peso boliviano"] = "BOP",
        ["peso convertible"] = "CUC",
        ["peso uruguayo"] = "UYU",
        ["pfund sterling"] = "GBP",
        ["philippine peso"] = "PHP",
        ["philippinischer peso"] = "PHP",
        ["platin"] = "XPT",
        ["platinum"] = "XPT",
        ["polish z oty"] = "PLZ",
        ["polish zloty"] = "PLN",
        ["polnische z oty"] = "PLZ",
        ["polnischer zloty"] = "PLN",
        ["portugiesisch guinea escudo"] = "GWE",
        ["portugiesischer escudo"] = "PTE",
        ["portuguese escudo"] = "PTE",
        ["pound"] = "ILP",
        ["pound sterling"] = "GBP",
        ["pula"] = "BWP",
        ["qatari rial"] = "QAR",
        ["quetzal"] = "GTQ",
        ["rand"] = "ZAR",
        ["rand finanz"] = "ZAL",
        ["renminbi"] = "CNY",
        ["renminbi yuan"] = "CNY",
        ["rhodesian dollar"] = "RHD",
        ["rhodesischer dollar"] = "RHD",
        ["rial omani"] = "OMR",
        ["riel"] = "KHR",
        ["rinet funds code"] = "XRE",
        ["rmb"] = "CNY",
        ["romanian leu"] = "RON",
        ["romanian leu a 52"] = "ROK",
        ["romanian old leu"] = "ROL",
        ["rouble"] = "SUR",
        ["ruandischer franc"] = "RWF",
        ["rubel der udssr"] = "SUR",
        ["rufiyaa"] = "MVR",
        ["rumanischer leu a 52"] = "ROK",
        ["rupiah"] = "IDR",
        ["rupie"] = "IDR",
        ["russian rouble"] = "RUR",
        ["russian ruble"] = "RUR",
        ["rwanda franc"] = "RWF",
        ["saint helena pound"] = "SHP",
        ["salomonen dollar"] = "SBD",
        ["sambischer kwacha"] = "ZMK",
        ["saudi arabischer rial"] = "SAR",
        ["saudi riyal"] = "SAR",
        ["schekel"] = "ILS",
        ["schilling"] = "ATS",
        ["schwedische krone"] = "SEK",
        ["schweizer franken"] = "CHF",
        ["schweizerfranken"] = "CHF",
        ["sdr special drawing right"] = "XDR",
        ["serbian dinar"] = "RSD",
        ["seychellen rupie"] = "SCR",
        ["seychelles rupee"] = "SCR",
        ["sfr"] = "CHF",
        ["silber"] = "XAG",
        ["silver"] = "XAG",
        ["simbabwe dollar"] = "ZWD",
        ["singapore dollar"] = "SGD",
        ["singapur dollar"] = "SGD",
        ["slovak koruna"] = "SKK",
        ["slovenian tolar"] = "SIT",
        ["slowakische krone"] = "SKK",
        ["slowenischer tolar"] = "SIT",
        ["sol"] = "PEN",
        ["solomon islands dollar"] = "SBD",
        ["som"] = "KGS",
        ["somali shilling"] = "SOS",
        ["somalischer schilling"] = "SOS",
        ["somoni"] = "TJS",
        ["sonderziehungsrecht"] = "XDR",
        ["south african financial rand"] = "ZAL",
        ["south african rand"] = "ZAR",
        ["south sudanese pound"] = "SSP",
        ["spanische peseta"] = "ESP",
        ["spanische pesete"] = "ESP",
        ["spanische pesete a konto"] = "ESA",
        ["spanische pesete konvertibel"] = "ESB",
        ["spanish peseta"] = "ESP",
        ["spanish peseta a account"] = "ESA",
        ["spanish peseta convertible"] = "ESB",
        ["special drawing rights"] = "XDR",
        ["sri lanka rupee"] = "LKR",
        ["sri lanka rupie"] = "LKR",
        ["st helena pfund"] = "SHP",
        ["sucre"] = "XSU",
        ["sudanese dinar"] = "SDD",
        ["sudanese pound"] = "SDG",
        ["suedafrikanischer rand"] = "ZAR",
        ["surinam dollar"] = "SRD",
        ["surinam guilder"] = "SRG",
        ["suriname guilder"] = "SRG",
        ["surinamesischer gulden"] = "SRG",
        ["swedish krona"] = "SEK",
        ["swiss franc"] = "CHF",
        ["syli"] = "GNE",
        ["syrian pound"] = "SYP",
        ["syrisches pfund"] = "SYP",
        ["tadschikischer rubel"] = "TJR",
        ["tajik rouble"] = "TJR",
        ["tajik ruble"] = "TJR",
        ["taka"] = "BDT",
        ["tala"] = "WST",
        ["talonas"] = "LTT",
        ["tansanischer schilling"] = "TZS",
        ["tanzanian shilling"] = "TZS",
        ["tenge"] = "KZT",
        ["testcode"] = "XTS",
        ["the codes assigned for transactions where no currency is involved"] = "XXX",
        ["tolar"] = "SIT",
        ["trinidad and tobago dollar"] = "TTD",
        ["trinidad und tobago dollar"] = "TTD",
        ["tschechische krone"] = "CZK",
        ["tschechoslowakische krone"] = "CSK",
        ["tschechoslowakische krone a 53"] = "CSJ",
        ["tuerkische lira"] = "TRY",
        ["tugrik"] = "MNT",
        ["tunesischer dinar"] = "TND",
        ["tunisian dinar"] = "TND",
        ["turkische lira"] = "TRL",
        ["turkmenistan manat"] = "TMM",
        ["turkmenistan new manat"] = "TMT",
        ["u s dollar"] = "USD",
        ["uae dirham"] = "AED",
        ["uganda old schilling"] = "UGW",
        ["uganda shilling"] = "UGX",
        ["ugandischer shilling"] = "UGS",
        ["uic franc"] = "XFU",
        ["uk pound"] = "GBP",
        ["ukrainian karbovanet"] = "UAK",
        ["ukrainischer karbovanetz"] = "UAK",
        ["ungarischer forint"] = "HUF",
        ["unidad de fomento"] = "CLF",
        ["unidad de valor constante uvc"] = "ECV",
        ["unidad de valor real"] = "COU",
        ["unidad previsional"] = "UYW",
        ["unidades de fomento"] = "CLF",
        ["united states dollar"] = "USD",
        ["uruguay peso en unidades indexadas"] = "UYI",
        ["uruguay peso en unidades indexadas ui"] = "UYI",
        ["uruguayan peso"] = "UYP",
        ["uruguayanischer peso"] = "UYP",
        ["uruguayischer peso"] = "UYU",
        ["us dollar"] = "USD",
        ["us dollar gleicher tag"] = "USS",
        ["us dollar nachster tag"] = "USN",
        ["us dollar next day"] = "USN",
        ["us dollar same day"] = "USS",
        ["usbekischer so m"] = "UZS",
        ["ussr rouble"] = "SUR",
        ["uzbekistan sum"] = "UZS",
        ["vae dirham"] = "AED",
        ["vatu"] = "VUV",
        ["venezuela bolivar"] = "VEB",
        ["viet nam old dong"] = "VNC",
        ["wei russischer rubel"] = "BYR",
        ["wir euro"] = "CHE",
        ["wir franc"] = "CHW",
        ["wir franc for electronic"] = "CHC",
        ["won"] = "KRW",
        ["yemeni dinar"] = "YDD",
        ["yemeni rial"] = "YER",
        ["yen"] = "JPY",
        ["yuan renminbi"] = "CNY",
        ["yugoslavian dinar"] = "YUN",
        ["zaire"] = "ZRZ",
        ["zimbabwe dollar new"] = "ZWN",
        ["zimbabwe dollar old"] = "ZWD",
        ["zimbabwe gold"] = "ZWG",
        ["zloty"] = "PLN",
        ["zypriotisches pfund"] = "CYP",
    };

    /// <summary>
    /// Canonical ISO code for a currency row. Returns null when no positive
    /// signal exists; the caller decides how to fall back (e.g. native
    /// currency).
    /// </summary>
    /// <remarks>
    /// Resolution order:
    ///  1. Embedded ISOCode column when it is a valid 3-letter alpha code.
    ///  2. ISOID → numeric ISO 4217.
    ///  3. Exact match of the folded Name column.
    ///  4. LocaleID fallback as a last resort.
    /// </remarks>
    public static string? Resolve(string? isoCode, int? isoId, string? name, int? localeId)
    {
        // NormalizeCode trims the text, upper-cases it and accepts it only if exactly three ASCII
        // letters remain. For example, " usd " becomes "USD", while "US$" or "EURO" give null and
        // resolution moves on to the numeric ID.
        var embedded = NormalizeCode(isoCode);
        // An accepted embedded code returns at once, without being checked against the ISOID, the
        // name or any table. A row with ISOCode "ABC" and ISOID 978 therefore resolves to "ABC",
        // not "EUR".
        if (embedded != null) return embedded;

        // The pattern `is > 0` rejects null, zero and negative IDs without reading Value, so Value
        // is only dereferenced when it exists. A positive ID missing from the table also falls
        // through: 978 gives "EUR", but 966 has no entry, so the name is tried next.
        if (isoId is > 0 && IsoByNumericId.TryGetValue(isoId.Value, out var byNumeric))
        {
            // The table value is returned as stored and is not passed through NormalizeCode again.
            return byNumeric;
        }

        // FoldName gives null for null, empty, whitespace-only or punctuation-only names.
        // Otherwise it gives lower-case words without accents, separated by single spaces, which
        // is the same form as the IsoByName keys.
        var nameKey = FoldName(name);
        // The table uses ordinal comparison and the key must match the whole folded name, with no
        // prefix or partial matching. "Swiss Franc" folds to "swiss franc" and hits "CHF". "Euro
        // (EUR)" folds to "euro eur" and misses, even though "euro" is a key.
        if (nameKey != null && IsoByName.TryGetValue(nameKey, out var byName))
        {
            // The stored code is returned unchanged. The same code can come from several
            // spellings, such as "schweizer franken", "schweizerfranken" and "sfr".
            return byName;
        }

        // This uses the same positive-value guard as the ISOID step, so a null or non-positive
        // locale ID skips straight to returning null. For example, a localeId of 2055 finds "CHF"
        // in IsoByLocaleId.
        if (localeId is > 0 && IsoByLocaleId.TryGetValue(localeId.Value, out var byLocale))
        {
            // The locale step runs only after the code, numeric ID and name steps have all failed.
            // A row whose name matches is therefore never decided by its locale.
            return byLocale;
        }

        // Null means none of the four steps produced a code. No default currency is picked here,
        // and that choice is left to the caller.
        return null;
    }

    /// <summary>
    /// Returns the trimmed, upper-cased code when it has the shape of a three-letter alphabetic
    /// code, and null otherwise. Whether the code is actually a known currency is not checked.
    /// </summary>
    private static string? NormalizeCode(string? value)
    {
        // This guard handles null, empty and whitespace-only input before any string method is
        // called. It also lets the compiler treat value as non-null on the next line.
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Trim removes whitespace at both ends only, so "U SD" keeps its inner space and later
        // fails the length check. ToUpperInvariant gives the same result whatever the current
        // culture is, so "usd" always becomes "USD".
        var trimmed = value.Trim().ToUpperInvariant();
        // The shape check runs on the upper-cased text, so lower-case input is accepted while
        // digits and symbols are not.
        if (!IsIsoCode(trimmed)) return null;
        // The returned string is the trimmed, upper-case form, not the caller's original text.
        return trimmed;
    }

    /// <summary>
    /// True only for exactly three characters, each between 'A' and 'Z' in ASCII. The tables are
    /// not consulted, so any three ASCII capitals pass.
    /// </summary>
    private static bool IsIsoCode(string value)
    {
        // A length test first rejects two-letter and four-letter strings, such as "DM" or "EURO",
        // before any characters are scanned.
        if (value.Length != 3) return false;
        // Each UTF-16 char is checked on its own, and the loop stops at the first character out of
        // range.
        foreach (var ch in value)
        {
            // This is a plain range comparison on the char value, so accented capitals such as
            // 'Ä', digits such as those in "978", and symbols all fail here.
            if (ch < 'A' || ch > 'Z') return false;
        }
        // It is reached only when the length is three and every character is an ASCII capital.
        return true;
    }

    /// <summary>
    /// Builds the lookup key for IsoByName. Accents are stripped, letters and digits are
    /// lower-cased, and each run of other characters becomes one space, with none at either end.
    /// Null comes back when no letter or digit is left.
    /// </summary>
    private static string? FoldName(string? value)
    {
        // Null, empty and whitespace-only names return null at once, so Resolve skips the name
        // step for them.
        if (string.IsNullOrWhiteSpace(value)) return null;

        // Normalization form D splits a precomposed letter into its base letter plus a separate
        // combining mark. For example, "ü" becomes "u" followed by a combining diaeresis, so the
        // mark can be dropped while the base letter is kept.
        var normalized = value.Normalize(System.Text.NormalizationForm.FormD);
        // The capacity is the normalized length, which the output can never exceed because each
        // input char adds at most one letter plus one space.
        var builder = new System.Text.StringBuilder(normalized.Length);
        // Records that one or more separator characters were seen since the last letter or digit.
        // The space is only written when the next letter or digit arrives, which collapses runs of
        // separators and drops them at the ends.
        var pendingSeparator = false;

        // The loop goes through UTF-16 chars, not whole text elements, so each base letter and
        // each combining mark is seen as its own char.
        foreach (var ch in normalized)
        {
            // The Unicode category is what identifies the combining marks that form D split off.
            var category = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch);
            // Marks must be skipped before the letter test, because a mark is not a letter or
            // digit and would otherwise set the separator flag. With that, "Österreichischer"
            // would fold to "o sterreichischer". With the skip it folds to "osterreichischer",
            // which matches the key mapped to "ATS".
            if (category == System.Globalization.UnicodeCategory.NonSpacingMark) continue;
            // Only letters and digits are kept. Digits survive, so "Bulgarian Lev A/99" folds to
            // "bulgarian lev a 99", which is a key.
            if (char.IsLetterOrDigit(ch))
            {
                // The check on builder.Length stops separators before the first word from adding a
                // leading space. Only one space is written however many separator characters came
                // before.
                if (pendingSeparator && builder.Length > 0) builder.Append(' ');
                // The flag is cleared so the following letters of the same word are appended with
                // no space between them.
                pendingSeparator = false;
                // ToLowerInvariant lower-cases the same way in every culture, which matches the
                // lower-case keys in IsoByName.
                builder.Append(char.ToLowerInvariant(ch));
            }
            else
            {
                // Spaces, hyphens, dots, apostrophes and other symbols all count as separators.
                // "U.S. Dollar" folds to "u s dollar" and "Pa'anga" folds to "pa anga", and both
                // are keys.
                pendingSeparator = true;
            }
        }

        // A trailing run of separators only sets the flag and never adds a space, so the key has
        // no trailing blank. Input such as "---" or "()" leaves the builder empty and gives null.
        return builder.Length > 0 ? builder.ToString() : null;
    }
}
