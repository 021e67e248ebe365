-- The tables, functions and procedure that the jobs read and write, on PostgreSQL 15. The
-- Oracle stand-in (stubs/Oracle.ManagedDataAccess) runs the jobs' Oracle SQL against them.

-- Oracle functions that PostgreSQL lacks. An Oracle DATE, which holds a time of day too, is a
-- timestamp(0) here.
CREATE FUNCTION nvl(anycompatible, anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION trunc(timestamp) RETURNS timestamp
    LANGUAGE sql IMMUTABLE AS 'SELECT date_trunc(''day'', $1)';

-- The firm schema of firm number firm01, used by the example and the tests.
CREATE SCHEMA firm01;

CREATE TABLE firm01.arlrcmaster (
    lccommodityno      varchar(10) NOT NULL,
    lccommoditytype    varchar(4)  NOT NULL,
    lcentrynumber      varchar(10) NOT NULL,
    lncommoditydelflag integer     NOT NULL DEFAULT 0
);

-- Delivery marking: the commodity summary and the lot summary.
CREATE TABLE arlcommditysumm (
    lcentrynumber          varchar(10) NOT NULL,
    lccommodityno          varchar(10) NOT NULL,
    lccommoditytype        varchar(4)  NOT NULL,
    lncommoditydelflag     integer     NOT NULL DEFAULT 0,
    lnusercommoditydelflag integer     NOT NULL DEFAULT 0,
    lngddate               timestamp(0)
);

CREATE TABLE arllotysumm (
    lccommonrefno    varchar(10) NOT NULL,
    lccommodityno    varchar(10) NOT NULL,
    lccommoditytype  varchar(4)  NOT NULL,
    lcloccode        varchar(15) NOT NULL,
    locationdelrate  numeric(16, 4) NOT NULL DEFAULT 0,
    lnlotdelflag     integer     NOT NULL DEFAULT 0,
    lddaterep        timestamp(0) NOT NULL
);

-- Lookups of Ldcommon, LdAddon and Ldmasters.
CREATE TABLE transactionmaster (
    firmnumber      varchar(10) NOT NULL,
    transactiondate timestamp(0) NOT NULL
);

CREATE TABLE exchangeparameter (
    firmnumber   varchar(10) NOT NULL,
    exchangecode varchar(4)  NOT NULL,
    po_closeth   integer     NOT NULL DEFAULT 0,
    pb_broker1   varchar(10) NOT NULL DEFAULT ''
);

CREATE TABLE custodianmaster (
    firmnumber varchar(10) NOT NULL,
    cp_type    varchar(2)  NOT NULL,
    cst_code   varchar(10) NOT NULL,
    cp_xvalue  varchar(20) NOT NULL
);

CREATE TABLE stockmaster (
    firmnumber   varchar(10) NOT NULL,
    stockcode    varchar(20) NOT NULL,
    exchangecode varchar(4)  NOT NULL
);

CREATE TABLE unitconversion (
    firmnumber     varchar(10) NOT NULL,
    fromunit       varchar(20) NOT NULL,
    tounit         varchar(20) NOT NULL,
    conversiontype varchar(2)  NOT NULL,
    multiplier     numeric     NOT NULL,
    divisor        numeric     NOT NULL,
    perrate        integer     NOT NULL DEFAULT 0
);

-- Margin release: the lines of an uploaded trade file, recorded by the procedure below.
CREATE SCHEMA bse_ibt_net_settlement_new;

CREATE TABLE bse_ibt_net_settlement_new.releasemargin (
    firmnumber      varchar(10) NOT NULL,
    financialyear   varchar(9)  NOT NULL,
    exchangecode    varchar(4)  NOT NULL,
    booktypecode    varchar(2)  NOT NULL,
    vallan          integer     NOT NULL,
    transactiondate timestamp(0) NOT NULL,
    parentbroker    varchar(10) NOT NULL,
    filename        varchar(100) NOT NULL,
    lineno          integer     NOT NULL,
    linetext        text        NOT NULL
);

-- Reads the trade file from the dump directory and records each of its lines against the
-- arguments. The date arrives as dd-Mon-yyyy text.
CREATE PROCEDURE bse_ibt_net_settlement_new.bo_997_1_releasemargin_test(
    po_firmnumber varchar, po_financialyear varchar, pc_exchangecode varchar, pc_booktypecode varchar,
    pn_vallan integer, pd_transactiondate varchar, pc_filename varchar, pc_dumpdirectory varchar,
    pc_parentbroker varchar)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO bse_ibt_net_settlement_new.releasemargin
    SELECT trim(po_firmnumber), trim(po_financialyear), trim(pc_exchangecode), trim(pc_booktypecode), pn_vallan,
           to_date(pd_transactiondate, 'DD-Mon-YYYY'), trim(pc_parentbroker), pc_filename, l.lineno, l.linetext
    FROM regexp_split_to_table(pg_read_file(rtrim(pc_dumpdirectory, '/') || '/' || pc_filename), E'\r?\n')
         WITH ORDINALITY AS l(linetext, lineno)
    WHERE l.linetext <> '';
END
$$;
