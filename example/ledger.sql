-- A sample ledger for the example (loaded after SolroTra.Library/db/schema.sql).
-- Log In as mgarcia / ledger-demo: she may see stores 101 and 102 (open) and 103 (closed), not 104.
CREATE ROLE mgarcia LOGIN PASSWORD 'ledger-demo';
GRANT SELECT ON ALL TABLES IN SCHEMA public TO mgarcia;

INSERT INTO users VALUES (1, 'mgarcia', 'Maria Garcia');
INSERT INTO stores VALUES (101, 'Downtown', false), (102, 'Airport', false), (103, 'Mall', true), (104, 'Harbour', false);
INSERT INTO userstores VALUES (1, 101), (1, 102), (1, 103);
INSERT INTO glaccounts VALUES ('1000', 'Cash', true), ('1200', 'Inventory', true), ('2000', 'Accounts Payable', true),
    ('4000', 'Food Sales', false), ('4100', 'Beverage Sales', false), ('5000', 'Food Cost', false),
    ('5100', 'Beverage Cost', false), ('6000', 'Labor', false);

INSERT INTO journal (storenum, batch, journalno, entrydate, ref, glacctnum, dr, cr, source, posted) VALUES
    (101, 'D0105', 'J1001', '2026-01-05', 'daily sales', '1000', 2450.00, 0, 'DSR', true),
    (101, 'D0105', 'J1001', '2026-01-05', 'daily sales', '4000', 0, 1800.00, 'DSR', true),
    (101, 'D0105', 'J1001', '2026-01-05', 'daily sales', '4100', 0, 650.00, 'DSR', true),
    (101, 'A0112', 'J1002', '2026-01-12', 'Fresh Farms inv 5531', '5000', 720.40, 0, 'AP', true),
    (101, 'A0112', 'J1002', '2026-01-12', 'Fresh Farms inv 5531', '2000', 0, 720.40, 'AP', true),
    (101, 'P0115', 'J1003', '2026-01-15', 'payroll', '6000', 1100.00, 0, 'GENJRN', true),
    (101, 'P0115', 'J1003', '2026-01-15', 'payroll', '1000', 0, 1100.00, 'GENJRN', true),
    (101, 'D0131', 'J1004', '2026-01-31', 'daily sales', '1000', 980.00, 0, 'DSR', false),
    (101, 'D0131', 'J1004', '2026-01-31', 'daily sales', '4000', 0, 700.00, 'DSR', false),
    (101, 'D0131', 'J1004', '2026-01-31', 'daily sales', '4100', 0, 280.00, 'DSR', false),
    (101, 'I0131', 'J1005', '2026-01-31', 'stock count', '5000', 35.25, 0, 'INVJE', false),
    (101, 'I0131', 'J1005', '2026-01-31', 'stock count', '1200', 0, 35.25, 'INVJE', false),
    (102, 'D0106', 'J2001', '2026-01-06', 'daily sales', '1000', 3100.00, 0, 'DSR', true),
    (102, 'D0106', 'J2001', '2026-01-06', 'daily sales', '4000', 0, 2000.00, 'DSR', true),
    (102, 'D0106', 'J2001', '2026-01-06', 'daily sales', '4100', 0, 1100.00, 'DSR', true),
    (102, 'A0120', 'J2002', '2026-01-20', 'Bev Distributors inv 77', '5100', 410.00, 0, 'AP', false),
    (102, 'A0120', 'J2002', '2026-01-20', 'Bev Distributors inv 77', '2000', 0, 410.00, 'AP', false),
    (103, 'D0107', 'J3001', '2026-01-07', 'daily sales', '1000', 500.00, 0, 'DSR', true),
    (103, 'D0107', 'J3001', '2026-01-07', 'daily sales', '4000', 0, 500.00, 'DSR', true),
    (104, 'D0108', 'J4001', '2026-01-08', 'daily sales', '1000', 9000.00, 0, 'DSR', true),
    (104, 'D0108', 'J4001', '2026-01-08', 'daily sales', '4000', 0, 9000.00, 'DSR', true),
    (101, 'D0203', 'J1006', '2026-02-03', 'daily sales', '1000', 1500.00, 0, 'DSR', true),
    (101, 'D0203', 'J1006', '2026-02-03', 'daily sales', '4000', 0, 1500.00, 'DSR', true);

INSERT INTO budgets VALUES
    (101, '4000', 'B', '2026-01-01', -2000.00), (101, '4100', 'B', '2026-01-01', -700.00),
    (102, '4000', 'B', '2026-01-01', -2100.00), (102, '4100', 'B', '2026-01-01', -1000.00),
    (103, '4000', 'B', '2026-01-01', -600.00), (104, '4000', 'B', '2026-01-01', -8000.00),
    (101, '4000', 'F', '2026-01-01', -2300.00), (101, '4000', 'B', '2026-02-01', -2100.00);
