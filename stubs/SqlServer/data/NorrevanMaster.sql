-- Sample companies: two with a memory ID, one without (left out of the company choice).
INSERT INTO DBMap (CompanyID, CompanyName, FiscalYearID, FiscalYearDesc, FiscalYearStartDate, FiscalYearEndDate, DBName, ClientID, MemoryId,
    sandBox_ApiUrl, moadian_ApiUrl, default_ApiUrl, PrivateKeyFileName, CertificatePathFileName) VALUES
('C1', N'شرکت نمونه آلفا', 1402, '1402', '14020101', '14021229', 'Alpha1402', 1, 'A11216', 'http://127.0.0.1:5080/', 'http://127.0.0.1:5080/', 'http://127.0.0.1:5080/', 'keys/Alpha1402.key', 'keys/Alpha1402.crt'),
('C2', N'شرکت نمونه بتا', 1403, '1403', '14030101', '14031229', 'Beta1403', 1, 'B22327', 'http://127.0.0.1:5080/', 'http://127.0.0.1:5080/', 'http://127.0.0.1:5080/', 'keys/Beta1403.key', 'keys/Beta1403.crt'),
('C3', N'شرکت بدون شناسه حافظه', 1403, '1403', '14030101', '14031229', 'Gamma1403', 1, NULL, 'http://127.0.0.1:5080/', 'http://127.0.0.1:5080/', 'http://127.0.0.1:5080/', 'keys/Gamma1403.key', 'keys/Gamma1403.crt');
