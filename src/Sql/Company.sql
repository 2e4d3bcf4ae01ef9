-- A company database (DBMap.DBName): the invoices to send, their rows and the log of every send.
CREATE TABLE TaxInvoice_Header (
    norrevan_InvoiceNo bigint NOT NULL PRIMARY KEY,
    norrevan_InvoiceDate char(8) NULL,
    taxid varchar(50) NULL,
    inno varchar(50) NULL,
    indatim bigint NULL,
    indati2m bigint NULL,
    inty int NULL,
    tob int NULL,
    inp int NULL,
    ins int NULL,
    tins varchar(50) NULL,
    irtaxid varchar(100) NULL,
    tinb varchar(50) NULL,
    tprdis bigint NULL,
    tdis bigint NULL,
    tadis bigint NULL,
    tvam bigint NULL,
    todam bigint NULL,
    tbill bigint NULL,
    tax17 bigint NULL,
    setm int NULL,
    cap bigint NULL,
    insp bigint NULL,
    tonw decimal(18, 2) NULL,
    torv bigint NULL,
    tocv decimal(18, 2) NULL,
    SendResult bit NOT NULL DEFAULT 0,
    tax_TaxId varchar(100) NULL,
    tax_ReferenceNumber varchar(100) NULL,
    tax_Uid varchar(100) NULL
);
CREATE TABLE TaxInvoice_Row (
    norrevan_InvoiceNo bigint NOT NULL,
    norrevan_RowID int NOT NULL,
    sstid varchar(50) NULL,
    sstt varchar(1000) NULL,
    am decimal(18, 2) NULL,
    fee decimal(18, 2) NULL,
    prdis bigint NULL,
    dis bigint NULL,
    adis bigint NULL,
    vra decimal(18, 2) NULL,
    vam bigint NULL,
    tsstam bigint NULL,
    olr decimal(18, 2) NULL,
    olam bigint NULL,
    odr decimal(18, 2) NULL,
    odam bigint NULL,
    CONSTRAINT PK_TaxInvoice_Row PRIMARY KEY (norrevan_InvoiceNo, norrevan_RowID)
);
CREATE TABLE TaxInvoiceLog (
    id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    norrevan_InvoiceNo bigint NOT NULL,
    SendingTime datetime NOT NULL,
    ComputerName varchar(100) NULL,
    IpAddress varchar(20) NULL,
    UserID int NULL,
    TaxMessage nvarchar(max) NULL
);
GO
-- Copies invoice @givno with its rows into a new invoice (the next number) of kind @factorType
-- (2 correction, 3 cancellation, 4 return from sale) that refers to the original's tax ID, unsent.
CREATE PROCEDURE tax_CreateReturnedInvoice @givno bigint, @factorType int
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO TaxInvoice_Header (norrevan_InvoiceNo, norrevan_InvoiceDate, inty, tob, inp, ins, tins, irtaxid, tinb,
        tprdis, tdis, tadis, tvam, todam, tbill, tax17, setm, cap, insp, tonw, torv, tocv)
    SELECT (SELECT MAX(norrevan_InvoiceNo) + 1 FROM TaxInvoice_Header), norrevan_InvoiceDate, inty, tob, inp, @factorType, tins, taxid, tinb,
        tprdis, tdis, tadis, tvam, todam, tbill, tax17, setm, cap, insp, tonw, torv, tocv
    FROM TaxInvoice_Header WHERE norrevan_InvoiceNo = @givno;
    INSERT INTO TaxInvoice_Row (norrevan_InvoiceNo, norrevan_RowID, sstid, sstt, am, fee, prdis, dis, adis, vra, vam, tsstam, olr, olam, odr, odam)
    SELECT (SELECT MAX(norrevan_InvoiceNo) FROM TaxInvoice_Header), norrevan_RowID, sstid, sstt, am, fee, prdis, dis, adis, vra, vam, tsstam, olr, olam, odr, odam
    FROM TaxInvoice_Row WHERE norrevan_InvoiceNo = @givno;
END
