-- The tests' ledger (loaded after SolroTra.Library/db/schema.sql by scripts/with-ledger).
-- jsmith may see stores 1 (open) and 3 (closed), not store 2; nobody can log in but is no SolroTra user.
CREATE ROLE jsmith LOGIN PASSWORD 'jsmith-pw';
CREATE ROLE nobody LOGIN PASSWORD 'nobody-pw';
GRANT SELECT ON ALL TABLES IN SCHEMA public TO jsmith, nobody;

INSERT INTO users VALUES (1, 'jsmith', 'Jane Smith'), (2, 'bdoe', 'Bob Doe');
INSERT INTO stores VALUES (1, 'Main Street', false), (2, 'Harbour', false), (3, 'Old Town', true);
INSERT INTO userstores VALUES (1, 1), (1, 3), (2, 2);
INSERT INTO glaccounts VALUES ('1000', 'Cash', true), ('4000', 'Sales', false), ('4100', 'Service Revenue', false),
    ('5000', 'Cost of Goods', false);

INSERT INTO journal (storenum, batch, journalno, entrydate, ref, glacctnum, dr, cr, source, posted) VALUES
    (1, 'B1', 'J1', '2026-01-05', 'day sales', '1000', 1000, 0, 'DSR', true),
    (1, 'B1', 'J1', '2026-01-05', 'day sales', '4000', 0, 1000, 'DSR', true),
    (1, 'B2', 'J2', '2026-01-10', 'invoice 77', '5000', 400, 0, 'AP', true),
    (1, 'B2', 'J2', '2026-01-10', 'invoice 77', '1000', 0, 400, 'AP', true),
    (1, 'B3', 'J3', '2026-01-20', 'late sales', '4000', 0, 50, 'DSR', false),
    (1, 'B3', 'J3', '2026-01-20', 'late sales', '1000', 50, 0, 'DSR', false),
    (1, 'B4', 'J4', '2026-01-25', 'invoice 78', '5000', 30, 0, 'AP', false),
    (1, 'B5', 'J5', '2026-01-26', 'stock count', '5000', 7, 0, 'INVJE', false),
    (1, 'B6', 'J6', '2026-01-27', 'correction', '4100', 0, 11, 'GENJRN', false),
    (1, 'B7', 'J7', '2026-02-03', 'day sales', '4000', 0, 200, 'DSR', true),
    (2, 'B8', 'J8', '2026-01-06', 'day sales', '4000', 0, 5000, 'DSR', true),
    (2, 'B8', 'J8', '2026-01-06', 'day sales', '1000', 5000, 0, 'DSR', true),
    (3, 'B9', 'J9', '2026-01-07', 'day sales', '4000', 0, 300, 'DSR', true),
    (3, 'B9', 'J9', '2026-01-07', 'day sales', '1000', 300, 0, 'DSR', true);

INSERT INTO budgets VALUES (1, '4000', 'B', '2026-01-01', -1200), (1, '4000', 'F', '2026-01-01', -1100),
    (1, '4000', 'B', '2026-02-01', -1300), (2, '4000', 'B', '2026-01-01', -9999), (3, '4000', 'B', '2026-01-01', -400);
