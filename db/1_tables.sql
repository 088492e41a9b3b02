-- Schema of every table the IM module names (T-SQL for SQL Server).
-- Headers (...h) are keyed by refno; cache tables (...i, ...ii, ...i0-i9) are filled by the *_sp
-- procedures or by the Excel import and carry createdt; ...user tables hold the viewers of a report.

-- Generic viewer table of VAimViewUser (funcno = the component's Funcno constant)
CREATE TABLE aimviewuserinfo (
    funcno nvarchar(50) NOT NULL,
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Order on-time delivery: VAimorderotinfo
CREATE TABLE aimorderotinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fcustno nvarchar(30) NULL,
    tcustno nvarchar(30) NULL,
    fduedt datetime NULL,
    tduedt datetime NULL,
    fpartno nvarchar(30) NULL,
    tpartno nvarchar(30) NULL,
    fbatno nvarchar(30) NULL,
    tbatno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    histday int NULL,
    days int NULL,
    sortby int NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL
)

CREATE TABLE aimorderotinfoi (
    refno nvarchar(20) NOT NULL,
    custno nvarchar(30) NULL,
    custname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    duedate datetime NULL,
    qty float NULL,
    nosendqty float NULL,
    sendqty float NULL,
    otdate datetime NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimorderotinfohuser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Production/sales status ("forthwith message"): VAimmessage
CREATE TABLE apdforthwithmesssageh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fromcustno nvarchar(30) NULL,
    tocustno nvarchar(30) NULL,
    fromdate datetime NULL,
    todate datetime NULL,
    fromduedt datetime NULL,
    toduedt datetime NULL,
    frompartno nvarchar(30) NULL,
    topartno nvarchar(30) NULL,
    frombatno nvarchar(30) NULL,
    tobatno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    days int NULL,
    histday int NULL,
    sortby int NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL,
    isordoutqty bit NULL
)

CREATE TABLE apdforthwithmesssagei (
    refno nvarchar(20) NOT NULL,
    seqno uniqueidentifier NOT NULL DEFAULT newid(),
    sortno int NULL,
    custno nvarchar(30) NULL,
    custname nvarchar(100) NULL,
    odno nvarchar(30) NULL,
    planno nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ordqty float NULL,
    planqty float NULL,
    duedt datetime NULL,
    sttype int NULL,
    battype int NULL,
    pdtype int NULL,
    putype int NULL,
    iqctype int NULL,
    gttype int NULL,
    pqctype int NULL,
    oqctype int NULL,
    ottype int NULL,
    gptype int NULL,
    createdt datetime NULL DEFAULT getdate(),
    PRIMARY KEY (refno, seqno)
)

CREATE TABLE apdforthwithmesssagei0 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    batno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    goodqty float NULL,
    onpuqty float NULL,
    onpdqty float NULL,
    ordoutqty float NULL,
    enetqty float NULL
)

CREATE TABLE apdforthwithmesssagei1 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    batno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    ppartdesc nvarchar(100) NULL,
    qty float NULL,
    pidate datetime NULL,
    oddate datetime NULL,
    nosendqty float NULL
)

CREATE TABLE apdforthwithmesssagei2 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    batno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    ppartdesc nvarchar(100) NULL,
    qty float NULL,
    pidate datetime NULL,
    pddate datetime NULL,
    nosendqty float NULL
)

CREATE TABLE apdforthwithmesssagei3 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    qty float NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    batno nvarchar(30) NULL,
    nosendqty float NULL,
    indate datetime NULL,
    pudate datetime NULL
)

CREATE TABLE apdforthwithmesssagei4 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    batno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    inqty float NULL,
    bkqty float NULL
)

CREATE TABLE apdforthwithmesssagei5 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    batno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    reqqty float NULL,
    recqty float NULL
)

CREATE TABLE apdforthwithmesssagei6 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    batno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    ppartdesc nvarchar(100) NULL,
    piqty float NULL,
    pibkqty float NULL
)

CREATE TABLE apdforthwithmesssagei7 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    batno nvarchar(30) NULL,
    custno nvarchar(30) NULL,
    custnoname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    badqty float NULL,
    qty float NULL
)

CREATE TABLE apdforthwithmesssagei8 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    custno nvarchar(30) NULL,
    custnoname nvarchar(100) NULL,
    batno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    qty float NULL,
    otdate datetime NULL,
    odduedt datetime NULL,
    nosendqty float NULL,
    odno nvarchar(30) NULL
)

CREATE TABLE apdforthwithmesssagei9 (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    odno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    requm float NULL,
    finum float NULL,
    recdate datetime NULL,
    gatherdate datetime NULL
)

CREATE TABLE apdforthwithuser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- CPK: VAimCPKinfo
CREATE TABLE aimcpkinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    fpartno nvarchar(30) NULL,
    tpartno nvarchar(30) NULL,
    fchkdate datetime NULL,
    tchkdate datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    pagesize int NULL,
    ranks int NULL,
    selectmode int NULL,
    chkmode int NULL,
    analysistype int NULL,
    numsheets int NULL,
    showdays int NULL
)

CREATE TABLE aimcpkinfoi (
    refno nvarchar(20) NOT NULL,
    chkdate datetime NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    ppartdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    chkdesc nvarchar(100) NULL,
    dvalue float NULL,
    uvalue float NULL,
    chksortno int NULL,
    chkvalue float NULL,
    oseqno nvarchar(200) NULL,
    batno nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    createdt datetime NULL DEFAULT getdate()
)
GO

-- Process capability: VAimpdabilityinfo
CREATE TABLE aimpdabilityinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    fpartno nvarchar(30) NULL,
    tpartno nvarchar(30) NULL,
    fchkdate datetime NULL,
    tchkdate datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    pagesize int NULL,
    ranks int NULL,
    selectmode int NULL,
    chkmode int NULL,
    analysistype int NULL,
    numsheets int NULL,
    showdays int NULL,
    isremovelusl bit NULL
)

CREATE TABLE aimpdabilityinfoi (
    refno nvarchar(20) NOT NULL,
    chkdate datetime NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    ppartdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    chkdesc nvarchar(100) NULL,
    dvalue float NULL,
    uvalue float NULL,
    avevalue float NULL,
    createdt datetime NULL DEFAULT getdate()
)
GO

-- Production progress: VAimProcessInfo
CREATE TABLE apdProcessInfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fromcustno nvarchar(30) NULL,
    tocustno nvarchar(30) NULL,
    frompartno nvarchar(30) NULL,
    topartno nvarchar(30) NULL,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    frombatno nvarchar(30) NULL,
    tobatno nvarchar(30) NULL,
    fromdate datetime NULL,
    todate datetime NULL,
    fromduedt datetime NULL,
    toduedt datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    days int NULL,
    histday int NULL,
    cwidth int NULL,
    pagesize int NULL,
    levs int NULL,
    ranks int NULL,
    sortby int NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL,
    ifshowppartno bit NULL,
    ifshowpdqty bit NULL,
    ifshownoqty bit NULL,
    iscustname bit NULL,
    isodref bit NULL,
    routetype1 nvarchar(10) NULL,
    routetype2 nvarchar(10) NULL,
    isoutdata bit NULL,
    hostseqno nvarchar(30) NULL,
    docno nvarchar(30) NULL,
    isordoutqty bit NULL
)

CREATE TABLE apdProcessInfoi (
    refno nvarchar(20) NOT NULL,
    seqno uniqueidentifier NOT NULL DEFAULT newid(),
    sortno int NULL,
    custno nvarchar(30) NULL,
    custname nvarchar(100) NULL,
    odno nvarchar(30) NULL,
    odref nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    ordqty float NULL,
    duedt datetime NULL,
    createdt datetime NULL DEFAULT getdate(),
    PRIMARY KEY (refno, seqno)
)

CREATE TABLE apdProcessInfoii (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    sortno int NULL,
    curlevel int NULL,
    ppartno nvarchar(30) NULL,
    cpartno nvarchar(30) NULL,
    cpartdesc nvarchar(100) NULL,
    routetype nvarchar(10) NULL,
    duedt datetime NULL,
    qty float NULL,
    pdqty float NULL,
    style int NULL,
    dook bit NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE apdProcessInfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- APS capacity: VAimcapacityinfo
CREATE TABLE aimpscapacityh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fmonth int NULL,
    tmonth int NULL,
    apstype nvarchar(30) NULL,
    isloadcapacity bit NULL,
    isloadorders bit NULL,
    isstandardaps bit NULL,
    isscheduledaps bit NULL,
    isnotrankedaps bit NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    cwidth int NULL,
    pagesize int NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

CREATE TABLE aimpscapacityi (
    refno nvarchar(20) NOT NULL,
    apstype nvarchar(30) NULL,
    apsdesc nvarchar(100) NULL,
    duedt datetime NULL,
    loadcapacity float NULL,
    loadorders float NULL,
    standardaps float NULL,
    scheduledaps float NULL,
    notrankedaps float NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimpscapacityuser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Excel data documents, shared directories, field sets: VAimdatadoc, VAimsetfields (aimdirsharedh has no writer)
-- aimdatadocseth must not have a workbook column (VAimstowatch selects workbook unqualified from the join).
CREATE TABLE aimdatadocseth (
    docno nvarchar(30) NOT NULL PRIMARY KEY,
    docname nvarchar(100) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimdatadocseti (
    seqno int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    docno nvarchar(30) NOT NULL,
    sortno int NULL,
    funcno nvarchar(50) NULL,
    funcdesc nvarchar(100) NULL,
    style int NULL,
    styledesc nvarchar(100) NULL,
    filename nvarchar(255) NULL,
    workbook nvarchar(100) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimdirsharedh (
    directoryno nvarchar(30) NOT NULL PRIMARY KEY,
    hostname nvarchar(100) NULL,
    directorydesc nvarchar(255) NULL
)

CREATE TABLE aimsetfieldh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    refdesc nvarchar(100) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimsetfieldi (
    seqno int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    fieldno nvarchar(30) NULL,
    fielddesc nvarchar(100) NULL,
    fieldlen int NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
GO

-- External Excel data viewer: VAimexdatainfo
CREATE TABLE aimexdatainfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    refdesc nvarchar(100) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL,
    styleno nvarchar(20) NULL,
    isxlechange bit NULL
)

CREATE TABLE aimexdatainfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Shipment parts: VAimotpartinfo
CREATE TABLE aimotpartinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fcustno nvarchar(30) NULL,
    tcustno nvarchar(30) NULL,
    fpartno nvarchar(30) NULL,
    tpartno nvarchar(30) NULL,
    fbatno nvarchar(30) NULL,
    tbatno nvarchar(30) NULL,
    fduedt datetime NULL,
    tduedt datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    days int NULL,
    histday int NULL,
    sortby int NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL,
    isbom bit NULL,
    isord bit NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL,
    picno int NULL,
    cwidth int NULL,
    pagesize int NULL
)

CREATE TABLE aimotpartinfoi (
    refno nvarchar(20) NOT NULL,
    custno nvarchar(30) NULL,
    custname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    otnoteno nvarchar(30) NULL,
    senddate datetime NULL,
    odno nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    qty float NULL,
    unitdesc nvarchar(20) NULL,
    flowstate nvarchar(50) NULL,
    flowdate datetime NULL,
    comment nvarchar(255) NULL,
    note nvarchar(255) NULL,
    remark nvarchar(255) NULL,
    goodqty float NULL,
    bafilename nvarchar(255) NULL,
    odfilename nvarchar(255) NULL,
    pdfilename nvarchar(255) NULL,
    pdpicname nvarchar(255) NULL,
    isbapic bit NULL,
    isodpic bit NULL,
    ispdfile bit NULL,
    ispdpic bit NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimotpartinfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Outgoing quality: VAimotqualityinfo
CREATE TABLE aimotqualityinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fcustno nvarchar(30) NULL,
    tcustno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    cwidth int NULL,
    pagesize int NULL,
    picno int NULL,
    sortby int NULL,
    isbom bit NULL,
    isord bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL,
    isrehost bit NULL,
    rehostno nvarchar(30) NULL
)

CREATE TABLE aimotqualityinfoi (
    refno nvarchar(20) NOT NULL,
    custno nvarchar(30) NULL,
    custname nvarchar(100) NULL,
    billno nvarchar(30) NULL,
    billnotype nvarchar(10) NULL,
    batno nvarchar(30) NULL,
    odno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    qty float NULL,
    unitdesc nvarchar(20) NULL,
    comment nvarchar(255) NULL,
    note nvarchar(255) NULL,
    remark nvarchar(255) NULL,
    bafilename nvarchar(255) NULL,
    odfilename nvarchar(255) NULL,
    pdfilename nvarchar(255) NULL,
    pdpicname nvarchar(255) NULL,
    isbapic bit NULL,
    isodpic bit NULL,
    ispdfile bit NULL,
    ispdpic bit NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimotqualityinfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Storage positions: VAimposlayout, VAimposstack
CREATE TABLE aimposlayouth (
    layoutno nvarchar(30) NOT NULL PRIMARY KEY,
    layoutdesc nvarchar(100) NULL,
    cellrow int NULL,
    cellcolumn int NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimposlayouti (
    layoutno nvarchar(30) NOT NULL,
    fposid nvarchar(30) NULL,
    tposid nvarchar(30) NULL,
    posdesc nvarchar(100) NULL,
    posindex nvarchar(20) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL
)

CREATE TABLE aimposstackh (
    posid nvarchar(30) NOT NULL PRIMARY KEY,
    posdesc nvarchar(100) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimposstacki (
    seqno int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    posid nvarchar(30) NOT NULL,
    sortno int NULL,
    stackqty float NULL,
    poscolor nvarchar(20) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
GO

-- Project flow: VAimprojectflowinfo
CREATE TABLE aimprojectflowinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fduedt datetime NULL,
    tduedt datetime NULL,
    fpartno nvarchar(30) NULL,
    tpartno nvarchar(30) NULL,
    fbatno nvarchar(30) NULL,
    tbatno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    histday int NULL,
    days int NULL,
    sortby int NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL
)

CREATE TABLE aimprojectflowinfoi (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    oseqno varchar(40) NULL,
    odno nvarchar(30) NULL,
    custno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    batno nvarchar(30) NULL,
    duedt datetime NULL,
    qty float NULL,
    puqty float NULL,
    purecqty float NULL,
    pustyle int NULL,
    pdqty float NULL,
    finqty float NULL,
    pdstyle int NULL,
    chkqty float NULL,
    chkstyle int NULL,
    otqty float NULL,
    otstyle int NULL,
    createdt datetime NULL DEFAULT getdate()
)
GO

-- Delivery scheduling: VAimprojectscheinfo
CREATE TABLE aimprojectscheinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fduedt datetime NULL,
    tduedt datetime NULL,
    fpartno nvarchar(30) NULL,
    tpartno nvarchar(30) NULL,
    fbatno nvarchar(30) NULL,
    tbatno nvarchar(30) NULL,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    days int NULL,
    histday int NULL,
    cwidth int NULL,
    levs int NULL,
    pagesize int NULL,
    ranks int NULL,
    sortby int NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL,
    ifshowppartno bit NULL,
    ifshowpdqty bit NULL,
    ifshownoqty bit NULL,
    routetype1 nvarchar(10) NULL,
    routetype2 nvarchar(10) NULL,
    isdeptdesc bit NULL
)

CREATE TABLE aimprojectscheinfoi (
    refno nvarchar(20) NOT NULL,
    seqno uniqueidentifier NOT NULL DEFAULT newid(),
    sortno int NULL,
    pdno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    deptdesc nvarchar(100) NULL,
    duedt datetime NULL,
    pdqty float NULL,
    noqty float NULL,
    createdt datetime NULL DEFAULT getdate(),
    PRIMARY KEY (refno, seqno)
)

CREATE TABLE aimprojectscheinfoii (
    refno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    sortno int NULL,
    curlevel int NULL,
    ppartno nvarchar(30) NULL,
    cpartno nvarchar(30) NULL,
    cpartdesc nvarchar(100) NULL,
    duedt datetime NULL,
    qty float NULL,
    pdqty float NULL,
    style int NULL,
    isprodtype bit NULL,
    dook bit NULL,
    createdt datetime NULL DEFAULT getdate()
)
GO

-- Supplier arrival statistics: VAimpsvendInfo; its twin VAimpsvendBase (pages aimpsvendBase*) on apdApsvendBase*
-- dodt of the vendor cache tables is yyyy-MM-dd text: the code writes it so and matches it in XPath as @dodt='yyyy-MM-dd'.
CREATE TABLE apdApsvendInfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fromdate datetime NULL,
    todate datetime NULL,
    fduedt datetime NULL,
    tduedt datetime NULL,
    fdodt datetime NULL,
    tdodt datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    cwidth int NULL,
    pagesize int NULL,
    selectmode int NULL,
    showdays int NULL,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    isbadamount bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

CREATE TABLE apdApsvendInfoi (
    refno nvarchar(20) NOT NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    dodt varchar(10) NULL,
    apsqty float NULL,
    allocationqty float NULL,
    sendqty float NULL,
    backqty float NULL,
    sendrate float NULL,
    badamount float NULL,
    sumapsqty float NULL,
    sumallocationqty float NULL,
    sumsendqty float NULL,
    sumbackqty float NULL,
    sumsendrate float NULL,
    sumbadamount float NULL,
    aveapsqty float NULL,
    aveallocationqty float NULL,
    avesendqty float NULL,
    avebackqty float NULL,
    avesendrate float NULL,
    avebadamount float NULL,
    style int NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE apdApsvendInfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)

CREATE TABLE apdApsvendBaseh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fromdate datetime NULL,
    todate datetime NULL,
    fduedt datetime NULL,
    tduedt datetime NULL,
    fdodt datetime NULL,
    tdodt datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    cwidth int NULL,
    pagesize int NULL,
    selectmode int NULL,
    showdays int NULL,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    isbadamount bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

CREATE TABLE apdApsvendBasei (
    refno nvarchar(20) NOT NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    dodt varchar(10) NULL,
    apsqty float NULL,
    allocationqty float NULL,
    sendqty float NULL,
    backqty float NULL,
    sendrate float NULL,
    badamount float NULL,
    sumapsqty float NULL,
    sumallocationqty float NULL,
    sumsendqty float NULL,
    sumbackqty float NULL,
    sumsendrate float NULL,
    sumbadamount float NULL,
    aveapsqty float NULL,
    aveallocationqty float NULL,
    avesendqty float NULL,
    avebackqty float NULL,
    avesendrate float NULL,
    avebadamount float NULL,
    style int NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE apdApsvendBaseuser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Purchase-in data: VAimpuindatainfo
CREATE TABLE aimpuindatainfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    fpartno nvarchar(30) NULL,
    tpartno nvarchar(30) NULL,
    fbatno nvarchar(30) NULL,
    tbatno nvarchar(30) NULL,
    fduedt datetime NULL,
    tduedt datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    days int NULL,
    sortby int NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

CREATE TABLE aimpuindatainfoi (
    refno nvarchar(20) NOT NULL,
    puno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    pudate datetime NULL,
    puqty float NULL,
    batno nvarchar(30) NULL,
    ingetdate datetime NULL,
    ingetqty float NULL,
    inchkdate datetime NULL,
    inchkqty float NULL,
    instodate datetime NULL,
    instoqty float NULL,
    ingettype int NULL,
    inchktype int NULL,
    instotype int NULL,
    shiptoname nvarchar(100) NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimpuindatainfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Incoming/process quality: VAimqualityinfo
CREATE TABLE aimqualityinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    cwidth int NULL,
    pagesize int NULL,
    picno int NULL,
    sortby int NULL,
    isbom bit NULL,
    isord bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL,
    isrehost bit NULL,
    rehostno nvarchar(30) NULL
)

CREATE TABLE aimqualityinfoi (
    refno nvarchar(20) NOT NULL,
    vendno nvarchar(30) NULL,
    billno nvarchar(30) NULL,
    billnotype nvarchar(10) NULL,
    batno nvarchar(30) NULL,
    odno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    qty float NULL,
    comment nvarchar(255) NULL,
    note nvarchar(255) NULL,
    remark nvarchar(255) NULL,
    tmpcol1 nvarchar(100) NULL,
    tmpcol2 nvarchar(100) NULL,
    tmpcol3 nvarchar(100) NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimqualityinfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Remote TPS hosts: VAimremotehost
CREATE TABLE aimremotehosth (
    hostno nvarchar(30) NOT NULL PRIMARY KEY,
    hostdesc nvarchar(100) NULL,
    hostip nvarchar(200) NULL,
    loginuserno nvarchar(20) NULL,
    loginpw nvarchar(100) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimremotehosti (
    seqno int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    hostno nvarchar(30) NOT NULL,
    sortno int NULL,
    compno nvarchar(30) NULL,
    compdesc nvarchar(100) NULL,
    hostid nvarchar(100) NULL,
    dbno nvarchar(100) NULL,
    dbdesc nvarchar(100) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Vendor store / material status: VAimrepstoreinfo
CREATE TABLE apdrepstoreinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    fdatedays int NULL,
    tdatedays int NULL,
    cwidth int NULL,
    pagesize int NULL,
    picno int NULL,
    sortby int NULL,
    isbom bit NULL,
    isord bit NULL,
    planmater bit NULL,
    isgetmat bit NULL,
    issendmat bit NULL,
    ispuship bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

CREATE TABLE apdrepstoreinfoi (
    refno nvarchar(20) NOT NULL,
    seqno uniqueidentifier NOT NULL DEFAULT newid(),
    sortno int NULL,
    vendno nvarchar(30) NULL,
    pdno nvarchar(30) NULL,
    sdate datetime NULL,
    duedt datetime NULL,
    batno nvarchar(30) NULL,
    odno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    ispremat bit NULL,
    isnogetmat bit NULL,
    isnomat bit NULL,
    isbeyondmat bit NULL,
    comment nvarchar(255) NULL,
    note nvarchar(255) NULL,
    remark nvarchar(255) NULL,
    tmpcol1 nvarchar(100) NULL,
    tmpcol2 nvarchar(100) NULL,
    tmpcol3 nvarchar(100) NULL,
    bafilename nvarchar(255) NULL,
    odfilename nvarchar(255) NULL,
    pdfilename nvarchar(255) NULL,
    pdpicname nvarchar(255) NULL,
    isbapic bit NULL,
    isodpic bit NULL,
    ispdfile bit NULL,
    ispdpic bit NULL,
    compid varchar(1) NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE apdrepstoreinfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- On-site vendor progress: VAimsceneInfo (its viewers are in apdsceneInfouser)
CREATE TABLE apdscenevendInfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    fdatedays int NULL,
    tdatedays int NULL,
    cwidth int NULL,
    pagesize int NULL,
    picno int NULL,
    sortby int NULL,
    isbom bit NULL,
    isord bit NULL,
    planmater bit NULL,
    isgetmat bit NULL,
    iscomple bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL,
    isrehost bit NULL,
    rehostno nvarchar(30) NULL
)

CREATE TABLE apdscenevendInfoi (
    refno nvarchar(20) NOT NULL,
    seqno uniqueidentifier NOT NULL DEFAULT newid(),
    sortno int NULL,
    vendno nvarchar(30) NULL,
    pdno nvarchar(30) NULL,
    pdseqno varchar(40) NULL,
    sdate datetime NULL,
    duedt datetime NULL,
    batno nvarchar(30) NULL,
    odno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    pdqty float NULL,
    sendqty float NULL,
    nosendqty float NULL,
    backqty float NULL,
    isgetmat bit NULL,
    isnogetmat bit NULL,
    isnomat bit NULL,
    isbeyondmat bit NULL,
    comment nvarchar(255) NULL,
    note nvarchar(255) NULL,
    remark nvarchar(255) NULL,
    tmpcol1 nvarchar(100) NULL,
    tmpcol2 nvarchar(100) NULL,
    tmpcol3 nvarchar(100) NULL,
    filename1 nvarchar(255) NULL,
    odfilename nvarchar(255) NULL,
    pdfilename nvarchar(255) NULL,
    pdpicname nvarchar(255) NULL,
    isbapic bit NULL,
    isodpic bit NULL,
    ispdfile bit NULL,
    ispdpic bit NULL,
    statemode int NULL,
    compid varchar(1) NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE apdsceneInfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Stock watch: VAimstowatch (header without the h suffix)
CREATE TABLE aststowatch (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    frompartno nvarchar(30) NULL,
    topartno nvarchar(30) NULL,
    fromdate datetime NULL,
    todate datetime NULL,
    frommattp nvarchar(30) NULL,
    tomattp nvarchar(30) NULL,
    fromabc nvarchar(10) NULL,
    toabc nvarchar(10) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    days int NULL,
    histday int NULL,
    sortby int NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

CREATE TABLE aststowatchi (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    finqty float NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aststowatchuser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Vendor APS base: VAimvendapsBase
CREATE TABLE apdvendApsBaseh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fromdate datetime NULL,
    todate datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    cwidth int NULL,
    pagesize int NULL,
    selectmode int NULL,
    showdays int NULL,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    isbadamount bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

CREATE TABLE apdvendApsBasei (
    refno nvarchar(20) NOT NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    dodt varchar(10) NULL,
    apsqty float NULL,
    sendqty float NULL,
    backqty float NULL,
    sendrate float NULL,
    badrate float NULL,
    badamount float NULL,
    sumapsqty float NULL,
    sumsendqty float NULL,
    sumbackqty float NULL,
    sumsendrate float NULL,
    sumbadrate float NULL,
    sumbadamount float NULL,
    aveapsqty float NULL,
    avesendqty float NULL,
    avebackqty float NULL,
    avesendrate float NULL,
    avebadrate float NULL,
    avebadamount float NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE apdvendApsBaseuser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Vendor vs supply plan: VAimvendapsInfo
CREATE TABLE apdvendApsInfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fromdate datetime NULL,
    todate datetime NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    cwidth int NULL,
    pagesize int NULL,
    selectmode int NULL,
    showdays int NULL,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    isbadamount bit NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

CREATE TABLE apdvendApsInfoi (
    refno nvarchar(20) NOT NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    dodt varchar(10) NULL,
    apsqty float NULL,
    sendqty float NULL,
    backqty float NULL,
    sendrate float NULL,
    badrate float NULL,
    badamount float NULL,
    sumapsqty float NULL,
    sumsendqty float NULL,
    sumbackqty float NULL,
    sumsendrate float NULL,
    sumbadrate float NULL,
    sumbadamount float NULL,
    aveapsqty float NULL,
    avesendqty float NULL,
    avebackqty float NULL,
    avesendrate float NULL,
    avebadrate float NULL,
    avebadamount float NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE apdvendApsInfouser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Vendor delivery on-time: VAimvendinpuinfo
CREATE TABLE aimvendinpuinfoh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fvendno nvarchar(30) NULL,
    tvendno nvarchar(30) NULL,
    fduedt datetime NULL,
    tduedt datetime NULL,
    fpartno nvarchar(30) NULL,
    tpartno nvarchar(30) NULL,
    fbatno nvarchar(30) NULL,
    tbatno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    histday int NULL,
    days int NULL,
    sortby int NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL
)

CREATE TABLE aimvendinpuinfoi (
    refno nvarchar(20) NOT NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    duedate datetime NULL,
    qty float NULL,
    nosendqty float NULL,
    sendqty float NULL,
    indate datetime NULL,
    createdt datetime NULL DEFAULT getdate()
)

CREATE TABLE aimvendinpuinfohuser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)
GO

-- Instant status and cushion documents: VAsgInstant
CREATE TABLE asgInstanth (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fpartno1 nvarchar(30) NULL, tpartno1 nvarchar(30) NULL,
    fpartno2 nvarchar(30) NULL, tpartno2 nvarchar(30) NULL,
    fpartno3 nvarchar(30) NULL, tpartno3 nvarchar(30) NULL,
    fpartno4 nvarchar(30) NULL, tpartno4 nvarchar(30) NULL,
    fpartno5 nvarchar(30) NULL, tpartno5 nvarchar(30) NULL,
    fpartno6 nvarchar(30) NULL, tpartno6 nvarchar(30) NULL,
    fseapartno1 nvarchar(30) NULL, tseapartno1 nvarchar(30) NULL,
    fseapartno2 nvarchar(30) NULL, tseapartno2 nvarchar(30) NULL,
    fseapartno3 nvarchar(30) NULL, tseapartno3 nvarchar(30) NULL,
    fseapartno4 nvarchar(30) NULL, tseapartno4 nvarchar(30) NULL,
    fseapartno5 nvarchar(30) NULL, tseapartno5 nvarchar(30) NULL,
    fseapartno6 nvarchar(30) NULL, tseapartno6 nvarchar(30) NULL,
    fseapartno7 nvarchar(30) NULL, tseapartno7 nvarchar(30) NULL,
    fseapartno8 nvarchar(30) NULL, tseapartno8 nvarchar(30) NULL,
    lockdate1 datetime NULL, fdate1 datetime NULL, tdate1 datetime NULL,
    lockdate2 datetime NULL, fdate2 datetime NULL, tdate2 datetime NULL,
    lockdate3 datetime NULL, fdate3 datetime NULL, tdate3 datetime NULL,
    lockdate4 datetime NULL, fdate4 datetime NULL, tdate4 datetime NULL,
    lockdate5 datetime NULL, fdate5 datetime NULL, tdate5 datetime NULL,
    lockdate6 datetime NULL, fdate6 datetime NULL, tdate6 datetime NULL,
    lockdate7 datetime NULL, fdate7 datetime NULL, tdate7 datetime NULL,
    lockdate8 datetime NULL, fdate8 datetime NULL, tdate8 datetime NULL,
    vendno1 nvarchar(30) NULL,
    vendno2 nvarchar(30) NULL,
    vendno3 nvarchar(30) NULL,
    vendno4 nvarchar(30) NULL,
    vendno5 nvarchar(30) NULL,
    vendno6 nvarchar(30) NULL,
    vendno8 nvarchar(30) NULL,
    fstoreno3 nvarchar(30) NULL,
    tstoreno3 nvarchar(30) NULL,
    storetype nvarchar(20) NULL,
    fctno7 nvarchar(30) NULL,
    tctno7 nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    isgreen bit NULL,
    isblue bit NULL,
    isyellow bit NULL,
    isred bit NULL,
    iflock bit NULL,
    iftranvend bit NULL,
    isoutdata bit NULL
)

CREATE TABLE asgInstanthuser (
    refno nvarchar(20) NOT NULL,
    sortno int NULL,
    userno nvarchar(20) NULL,
    display bit NULL,
    lasteditby nvarchar(20) NULL
)

CREATE TABLE asgInstantmaini (
    refno nvarchar(20) NOT NULL,
    seqno uniqueidentifier NOT NULL DEFAULT newid(),
    sortno int NULL,
    Instant nvarchar(10) NULL,
    seapartno nvarchar(30) NULL,
    seapartdesc nvarchar(100) NULL,
    dodt datetime NULL,
    lockdate datetime NULL,
    weight3 float NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    unitdesc nvarchar(20) NULL,
    curdesc nvarchar(50) NULL,
    iflock bit NULL,
    remark nvarchar(255) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    createdt datetime NULL DEFAULT getdate(),
    PRIMARY KEY (refno, seqno)
)

CREATE TABLE asginstanttype (
    refno nvarchar(20) NOT NULL
)

CREATE TABLE asgInstantCushh (
    cushno nvarchar(20) NOT NULL PRIMARY KEY,
    dodt datetime NULL,
    doby nvarchar(20) NULL,
    dook bit NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

CREATE TABLE asgInstantCushi (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    cushno nvarchar(20) NOT NULL,
    sortno int NULL,
    seapartno nvarchar(30) NULL,
    seapartdesc nvarchar(100) NULL,
    orefno nvarchar(20) NULL,
    oseqno varchar(40) NULL,
    lockdate datetime NULL,
    weight3 float NULL,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    unitdesc nvarchar(20) NULL,
    curdesc nvarchar(50) NULL,
    remark nvarchar(255) NULL,
    Instant nvarchar(10) NULL,
    iflock bit NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

CREATE TABLE asgInstantCushhist (
    cushno nvarchar(20) NOT NULL
)
GO

-- Material shortage: pages aimlackstuffRpt / aimpdlackstuffedit (component VAimlackstuff)
CREATE TABLE apdpdlackstuffh (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fromdate datetime NULL,
    todate datetime NULL,
    frompartno nvarchar(30) NULL,
    topartno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    createby nvarchar(20) NULL,
    lasteditby nvarchar(20) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    times int NULL,
    pagetime int NULL,
    days int NULL,
    sortby int NULL,
    isoutdata bit NULL,
    hostno nvarchar(30) NULL,
    docno nvarchar(30) NULL
)

-- its cache (VAimlackstuff.GetRpt, aimpdlackstuff_sp): the materials still to receive of the production order lines
CREATE TABLE apdpdlackstuffi (
    refno nvarchar(20) NOT NULL,
    pdno nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    duedt datetime NULL,
    ppartno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    reqqty float NULL,
    recqty float NULL,
    lackqty float NULL,
    style int NULL,
    createdt datetime NULL DEFAULT getdate()
)
GO

-- ERP: users and company settings (asyuser must have no refno/funcno column: the GetUser joins name them unqualified)
CREATE TABLE asyuser (
    userno nvarchar(20) NOT NULL PRIMARY KEY,
    lname nvarchar(100) NULL,
    password nvarchar(100) NULL
)

CREATE TABLE asycompany (
    compid nvarchar(20) NOT NULL PRIMARY KEY,
    sub4 nvarchar(200) NULL,
    sub6 nvarchar(100) NULL
)

CREATE TABLE asycomppara2 (
    gthavepd bit NULL,
    getqtyoversto bit NULL,
    bavendsel bit NULL,
    ifsizerun bit NULL
)

CREATE TABLE asyalert (
    refno nvarchar(20) NOT NULL,
    funcno nvarchar(50) NOT NULL,
    reffld nvarchar(30) NULL,
    dotype nvarchar(20) NULL,
    refby nvarchar(20) NULL,
    refcreateby nvarchar(20) NULL,
    remark nvarchar(255) NULL
)
GO

-- ERP: masters (stores, customers, vendors, currencies, parts, units, personnel)
CREATE TABLE aststoretype (
    storetpno nvarchar(20) NOT NULL PRIMARY KEY,
    storetpdesc nvarchar(100) NULL
)

CREATE TABLE aaccust (
    custno nvarchar(30) NOT NULL PRIMARY KEY,
    shortname nvarchar(100) NULL
)

CREATE TABLE aacvend (
    vendno nvarchar(30) NOT NULL PRIMARY KEY,
    shortname nvarchar(100) NULL,
    vendname nvarchar(100) NULL
)

CREATE TABLE aaccurrency (
    curcode nvarchar(10) NOT NULL PRIMARY KEY,
    curdesc nvarchar(50) NULL
)

CREATE TABLE abaproddocu (
    partno nvarchar(30) NOT NULL PRIMARY KEY,
    partdesc nvarchar(100) NULL,
    sizes nvarchar(100) NULL,
    unit nvarchar(20) NULL,
    pdfilename nvarchar(255) NULL,
    pdpicname nvarchar(255) NULL,
    mattp nvarchar(20) NULL,
    abc nvarchar(10) NULL
)

CREATE TABLE abaunit (
    unitno nvarchar(20) NOT NULL PRIMARY KEY,
    unitdesc nvarchar(20) NULL
)

CREATE TABLE apepersdocu (
    pers_no nvarchar(20) NOT NULL PRIMARY KEY,
    lastname nvarchar(100) NULL
)
GO

-- ERP: production/outsourcing orders and purchase-in documents (GetItemByPdno, VAimsceneInfo.AddState)
-- (receipts, inspections, store-ins and returns name the purchase-order line in oseqno; their dodt and badqty are read by the vendor delivery procedures)
CREATE TABLE apdprodh (
    pdno nvarchar(30) NOT NULL PRIMARY KEY,
    pdref nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    dodt datetime NULL,
    doby nvarchar(20) NULL,
    duedt datetime NULL,
    curcode nvarchar(10) NULL,
    excrate float NULL,
    taxtype nvarchar(10) NULL,
    taxrate float NULL,
    pdmode nvarchar(10) NULL,
    dook bit NULL
)

CREATE TABLE apdprodi (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    pdno nvarchar(30) NOT NULL,
    sortno int NULL,
    partno nvarchar(30) NULL,
    partdesc nvarchar(100) NULL,
    ppartno nvarchar(30) NULL,
    sizes nvarchar(100) NULL,
    sizeof nvarchar(100) NULL,
    pdqty float NULL,
    reqqty float NULL,
    unit nvarchar(20) NULL,
    unitrate float NULL,
    finqty float NULL,
    sendqty float NULL,
    shiptono nvarchar(30) NULL,
    openbom bit NULL,
    routetype nvarchar(10) NULL,
    finished bit NULL,
    duedt datetime NULL,
    oprice float NULL,
    salerate float NULL,
    osum float NULL,
    psum float NULL,
    bomseqno varchar(40) NULL,
    orefno nvarchar(20) NULL,
    osortno int NULL,
    oreftype nvarchar(10) NULL,
    oseqno varchar(40) NULL,
    batno nvarchar(30) NULL,
    tranfromno nvarchar(30) NULL,
    remark nvarchar(255) NULL,
    pers_no nvarchar(20) NULL,
    statemode int NULL
)

CREATE TABLE apdprodmat (
    pdseqno varchar(40) NOT NULL,
    partno nvarchar(30) NULL,
    reqqty float NULL,
    recqty float NULL
)

CREATE TABLE apiprodi (
    oseqno varchar(40) NULL,
    sendqty float NULL,
    dodt datetime NULL
)

CREATE TABLE apigeth (
    pigetno nvarchar(20) NOT NULL PRIMARY KEY,
    tpichkno nvarchar(20) NULL,
    tpdno nvarchar(30) NULL,
    dodt datetime NULL
)

CREATE TABLE apigeti (
    pigetno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    sendqty float NULL
)

CREATE TABLE apichkh (
    pichkno nvarchar(20) NOT NULL PRIMARY KEY,
    tpdno nvarchar(30) NULL,
    dodt datetime NULL
)

CREATE TABLE apichki (
    pichkno nvarchar(20) NOT NULL,
    oseqno varchar(40) NULL,
    sendqty float NULL,
    badqty float NULL
)

CREATE TABLE apibacki (
    oseqno varchar(40) NULL,
    sendqty float NULL,
    dodt datetime NULL
)
GO
