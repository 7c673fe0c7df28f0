/*
 * Reciters with explicit numbers from 1 to 25, and None as 0, the default. Because each value is
 * written out, reordering lines keeps every reciter's number, and a new reciter needs an unused
 * number.
 */
namespace Cyredex.Domain.Enums;

public enum ReciterId
{
    None = 0,
    Alafasy = 1,
    Husary = 2,
    Minshawi = 3,
    AbdulBasit = 4,
    Sudais = 5,
    MaherMuaiqly = 6,
    Ghamadi = 7,
    HaniRifai = 8,
    Hudhaify = 9,
    Shuraym = 10,
    NasserQatami = 11,
    MuhammadAyyoub = 12,
    AbdullahBasfar = 13,
    AbuBakrShatri = 14,
    MuhammadJibreel = 15,
    YasserDussary = 16,
    AhmadAjamy = 17,
    Tablawi = 18,
    IbrahimAkhdar = 19,
    KhaledQahtani = 20,
    SalahBudair = 21,
    WadeeHammadi = 22,
    KhalifaTunaiji = 23,
    IdreesAbkar = 24,
    AbdulSamad = 25,
}
