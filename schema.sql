-- The garage table: ConnectionPoolManager.CheckConnection counts it to test a pooled connection.
CREATE TABLE IF NOT EXISTS garage (
  id INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(50) NOT NULL
);
