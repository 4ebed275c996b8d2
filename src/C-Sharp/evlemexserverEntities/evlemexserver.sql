CREATE DATABASE IF NOT EXISTS evlemexserver;
CREATE TABLE IF NOT EXISTS evlemexserver.Users (
    id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    emailaddress VARCHAR(255)
);
CREATE USER IF NOT EXISTS 'evlemex'@'localhost' IDENTIFIED BY 'evlemex';
GRANT ALL PRIVILEGES ON evlemexserver.* TO 'evlemex'@'localhost';
