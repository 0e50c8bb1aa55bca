INSERT INTO dbo.PLC (ssBlock, ssAddress, ssValue) VALUES ('1', '10', 'old'), ('1', '11', 'old'), ('1', '12', 'old'), ('1', '13', 'old');
