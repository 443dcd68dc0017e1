-- The ledger behind SolroTra's stored procedures, for PostgreSQL 15 (SQL Server does not run here).
-- Each procedure is a function of the same name taking the parameters the business objects send
-- (names without @) and returning the columns in the order their Fetch reads them; the SQL Server
-- stand-in (stubs/SqlServer) hands each stored-procedure call on to it.
-- The ...sql parameters are WHERE fragments built by SharedTools, e.g. " AND ( storenum = 1 OR
-- storenum BETWEEN 3 AND 5) ", appended to a query whose columns are named as the fragments name
-- them (storenum, acctnum, glacctnum, code); an empty fragment filters nothing.

CREATE TABLE users (
    userid integer PRIMARY KEY,
    username varchar(20) NOT NULL UNIQUE,
    fullname varchar(50) NOT NULL
);

CREATE TABLE stores (
    storenum integer PRIMARY KEY,
    name varchar(50) NOT NULL,
    closed boolean NOT NULL DEFAULT false
);

CREATE TABLE userstores (
    userid integer NOT NULL REFERENCES users,
    storenum integer NOT NULL REFERENCES stores,
    PRIMARY KEY (userid, storenum)
);

CREATE TABLE glaccounts (
    acctnum varchar(8) PRIMARY KEY,
    description varchar(35) NOT NULL,
    balancesheet boolean NOT NULL          -- false: a P&L account
);

-- journal lines; posted lines always count, unposted ones only when their source is included
CREATE TABLE journal (
    id serial PRIMARY KEY,
    storenum integer NOT NULL REFERENCES stores,
    batch varchar(10) NOT NULL,
    journalno varchar(10) NOT NULL,
    entrydate date NOT NULL,
    ref varchar(30) NOT NULL DEFAULT '',
    glacctnum varchar(8) NOT NULL REFERENCES glaccounts,
    dr numeric(14,2) NOT NULL DEFAULT 0,
    cr numeric(14,2) NOT NULL DEFAULT 0,
    source varchar(6) NOT NULL CHECK (source IN ('DSR', 'AP', 'INVJE', 'GENJRN')),
    posted boolean NOT NULL
);

CREATE TABLE budgets (
    storenum integer NOT NULL REFERENCES stores,
    glacctnum varchar(8) NOT NULL REFERENCES glaccounts,
    code varchar(10) NOT NULL,
    budgetdate date NOT NULL,
    amount numeric(14,2) NOT NULL
);

-- the journal lines a user may see (the stores assigned to the user) that the include flags let count:
-- open and closed stores, posted lines, and the unposted lines of the included sources
CREATE FUNCTION userlines(userid integer, includeopen boolean, includeclosed boolean, includeunposteddsrs boolean,
    includeunpostedap boolean, includeunpostedinvje boolean, includeunpostedgenjrn boolean)
RETURNS TABLE (id integer, storenum integer, batch varchar, journalno varchar, entrydate date, ref varchar,
    glacctnum varchar, acctnum varchar, dr numeric, cr numeric, amount numeric, source varchar, posted boolean,
    closed boolean, balancesheet boolean)
LANGUAGE sql STABLE AS $$
    SELECT j.id, j.storenum, j.batch, j.journalno, j.entrydate, j.ref, j.glacctnum, a.acctnum, j.dr, j.cr, j.dr - j.cr,
           j.source, j.posted, s.closed, a.balancesheet
    FROM journal j
    JOIN stores s ON s.storenum = j.storenum
    JOIN glaccounts a ON a.acctnum = j.glacctnum
    JOIN userstores u ON u.storenum = j.storenum AND u.userid = userlines.userid
    WHERE (s.closed AND includeclosed OR NOT s.closed AND includeopen)
      AND (j.posted OR j.source = 'DSR' AND includeunposteddsrs OR j.source = 'AP' AND includeunpostedap
           OR j.source = 'INVJE' AND includeunpostedinvje OR j.source = 'GENJRN' AND includeunpostedgenjrn)
$$;

CREATE FUNCTION excelgetuser(username varchar)
RETURNS TABLE (userid integer, fullname varchar)
LANGUAGE sql STABLE AS $$
    SELECT u.userid, u.fullname FROM users u WHERE lower(u.username) = lower(excelgetuser.username)
$$;

CREATE FUNCTION excelgetuserstores(userid integer, storenumsql varchar)
RETURNS TABLE (storenum integer)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY EXECUTE 'SELECT storenum FROM userstores WHERE userid = $1' || coalesce(storenumsql, '') ||
        ' ORDER BY storenum' USING userid;
END
$$;

CREATE FUNCTION excelgetgldesc(acctnum varchar, INOUT description varchar, userid integer)
LANGUAGE sql STABLE AS $$
    SELECT a.description FROM glaccounts a
    WHERE a.acctnum = excelgetgldesc.acctnum
      AND EXISTS (SELECT 1 FROM userstores u WHERE u.userid = excelgetgldesc.userid)
$$;

-- balance-sheet accounts, lines up to asofdate, a balance per store
CREATE FUNCTION excelgetbal(storenumsql varchar, glacctnumsql varchar, asofdate timestamp, includeopen boolean,
    includeclosed boolean, includeunposteddsrs boolean, includeunpostedap boolean, includeunpostedinvje boolean,
    includeunpostedgenjrn boolean, userid integer)
RETURNS TABLE (balance numeric)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY EXECUTE 'SELECT sum(amount) FROM userlines($1, $2, $3, $4, $5, $6, $7) WHERE balancesheet AND entrydate <= $8' ||
        coalesce(storenumsql, '') || coalesce(glacctnumsql, '') || ' GROUP BY storenum'
        USING userid, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje,
              includeunpostedgenjrn, asofdate;
END
$$;

-- P&L accounts, lines from startdate to enddate, per store: posted lines of open stores (current) and
-- of closed stores (historical), and the unposted lines of each source
CREATE FUNCTION excelgetpl(storenumsql varchar, glacctnumsql varchar, cogsglacctnumsql varchar, startdate timestamp,
    enddate timestamp, includeopen boolean, includeclosed boolean, includeunposteddsrs boolean,
    includeunpostedap boolean, includeunpostedinvje boolean, includeunpostedgenjrn boolean, userid integer)
RETURNS TABLE (currentamount numeric, historicalamount numeric, unposteddsramount numeric, unpostedapamount numeric,
    unpostedinvjeamount numeric, unpostedgenjrnamount numeric)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY EXECUTE 'SELECT sum(amount) FILTER (WHERE posted AND NOT closed), sum(amount) FILTER (WHERE posted AND closed),' ||
        ' sum(amount) FILTER (WHERE NOT posted AND source = ''DSR''), sum(amount) FILTER (WHERE NOT posted AND source = ''AP''),' ||
        ' sum(amount) FILTER (WHERE NOT posted AND source = ''INVJE''), sum(amount) FILTER (WHERE NOT posted AND source = ''GENJRN'')' ||
        ' FROM userlines($1, $2, $3, $4, $5, $6, $7) WHERE NOT balancesheet AND entrydate BETWEEN $8 AND $9' ||
        coalesce(storenumsql, '') || coalesce(glacctnumsql, '') || coalesce(cogsglacctnumsql, '') || ' GROUP BY storenum'
        USING userid, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje,
              includeunpostedgenjrn, startdate, enddate;
END
$$;

-- the journal lines behind excelgetpl, in date order
CREATE FUNCTION excelgetpldetail(storenumsql varchar, glacctnumsql varchar, cogsglacctnumsql varchar, startdate timestamp,
    enddate timestamp, includeopen boolean, includeclosed boolean, includeunposteddsrs boolean,
    includeunpostedap boolean, includeunpostedinvje boolean, includeunpostedgenjrn boolean, userid integer)
RETURNS TABLE (store integer, batch varchar, journalno varchar, date timestamp, ref varchar, account varchar,
    dr numeric, cr numeric, rectype varchar, sortorder integer)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY EXECUTE 'SELECT storenum, batch, journalno, entrydate::timestamp, ref, glacctnum, dr, cr,' ||
        ' (CASE WHEN posted THEN ''Posted'' ELSE ''Unposted '' || source END)::varchar, id' ||
        ' FROM userlines($1, $2, $3, $4, $5, $6, $7) WHERE NOT balancesheet AND entrydate BETWEEN $8 AND $9' ||
        coalesce(storenumsql, '') || coalesce(glacctnumsql, '') || coalesce(cogsglacctnumsql, '') || ' ORDER BY entrydate, id'
        USING userid, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje,
              includeunpostedgenjrn, startdate, enddate;
END
$$;

-- budget amounts of the budget codes, budget dates from startdate to enddate, per store
CREATE FUNCTION excelgetbud(storenumsql varchar, glacctnumsql varchar, codesql varchar, startdate timestamp,
    enddate timestamp, userid integer)
RETURNS TABLE (amount numeric)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY EXECUTE 'SELECT sum(amount) FROM budgets' ||
        ' WHERE storenum IN (SELECT storenum FROM userstores WHERE userid = $1) AND budgetdate BETWEEN $2 AND $3' ||
        coalesce(storenumsql, '') || coalesce(glacctnumsql, '') || coalesce(codesql, '') || ' GROUP BY storenum'
        USING userid, startdate, enddate;
END
$$;
