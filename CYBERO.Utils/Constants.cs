/// <summary>
/// Numeric product codes in blocks of ten per product line, with each line's editions numbered
/// consecutively from the block's first value.
/// </summary>
public enum ProductCodes
{
    tacholog2 = 1,
    tacholog2Server = 2,
    tacholog2Client = 3,
    tacholog2Terminal = 4,

    zaarcNext = 11,
    zaarcNextServer = 12,
    zaarcNextClient = 13,
    zaarcNextTerminal = 14,

    kiArcDesk = 21,
    kiArcDeskServer = 22,
    kiArcDeskClient = 23,
}
