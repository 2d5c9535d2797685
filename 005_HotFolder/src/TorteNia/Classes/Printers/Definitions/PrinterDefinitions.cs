namespace TorteNia.Classes.Printers.Definitions
{
    /// <summary>
    /// Print sizes of the hot folders. The numbers are what Input.xml (print_size),
    /// PrintSizeMapping.xml (size id) and borders.xml (size) hold; the names are the language keys
    /// (section PrintSizes) and the archive folder names. The sizes ending in D are duplex orders.
    /// </summary>
    public enum PSize
    {
        s3x5 = 1,
        s4x6 = 2,
        s5x7 = 3,
        s6x8 = 4,
        s6x9 = 5,
        s8x4 = 6,
        s8x5 = 7,
        s8x6 = 8,
        s8x8 = 9,
        s8x10 = 10,
        s8x12 = 11,
        s8x6x2 = 12,
        s8x4x3 = 13,
        s8x10_50 = 14,
        s8x10_75 = 15,
        s4x4x2x3 = 16,
        s8x10D = 17,
        s8x12D = 18,
        s8x6x2D = 19,
        s8x4x3D = 20,
        s8x10_50D = 21,
        s8x10_75D = 22,
        s4x4x2x3D = 23
    }

    /// <summary>
    /// Printer states; the names are the keys of the DEVICE_STATUS language table.
    /// </summary>
    public enum PrinterStatus
    {
        STATUS_UNKNOWN,
        STATUS_OK,
        STATUS_PRINTING,
        STATUS_NOBUFFER,
        STATUS_MOTCOOLING,
        STATUS_NOSTATUS,
        STATUS_PAPEROUT,
        STATUS_RIBBONOUT,
        STATUS_COVEROPEN,
        STATUS_RIBBONERR,
        STATUS_PAPERERR,
        STATUS_PAPERJAM,
        STATUS_SCRAPBOXERR,
        STATUS_DATAERR,
        STATUS_SYSTEMERR,
        STATUS_HARDWAREERR,
        STATUS_DUNITERROR,
        STATUS_NOT_INITIALIZED,
        STATUS_OFFLINE,
        STATUS_DUNIT_SUPPLYJAM,
        STATUS_DUNIT_PASSJAM,
        STATUS_DUNIT_SHELLJAM,
        STATUS_DUNIT_EJECTJAM,
        STATUS_DUNIT_MOTORCAPSTAN,
        STATUS_DUNIT_MOTORSHELL,
        STATUS_DUNIT_PINCH,
        STATUS_DUNIT_PASS_GUIDE,
        STATUS_DUNIT_SKEW_GUIDE,
        STATUS_DUNIT_SKEW_REJECT,
        STATUS_DUNIT_SHELL_ROTATE,
        STATUS_DUNIT_LEVER,
        STATUS_DUNIT_CUTTER,
        STATUS_DUNIT_TRAYOUT,
        STATUS_DUNIT_COVER_OUT
    }

    /// <summary>
    /// Supported printer models. None stands for no printer (the input ICM profile in the admin
    /// window).
    /// </summary>
    public enum PrinterTypes
    {
        None,
        DS40,
        DS80,
        DS80D,
        RX,
        DS620,
        CW02
    }
}
