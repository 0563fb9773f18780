INSERT INTO [dbo].[Internal_Reports] VALUES (1, 'Stores', 'SELECT [Store], [Address1], [City] FROM [dbo].[Store]', 1), (2, 'Broken', 'SELECT [Nothing] FROM [dbo].[Missing]', 1), (3, 'Old', 'SELECT 1 AS [One]', 0), (4, 'Invoices', 'SELECT COUNT(*) AS [Invoices] FROM [dbo].[Header]', 1);
INSERT INTO [dbo].[Store] VALUES (1, '12 Main St, Suite 4', '', 'Springfield', 'IL', '555-0100'), (2, '9 Oak Ave', 'Rear', 'Shelbyville', 'IL', '555-0200');
INSERT INTO [dbo].[Header] VALUES (1, '2026-01-01'), (1, '2026-01-31'), (1, '2026-02-01'), (2, '2026-01-15'), (2, '2025-12-31');
INSERT INTO [dbo].[Internal_ReportResults] VALUES (4, 7, 'Invoices');
GO
