#!/usr/bin/env bash
# Installs MariaDB from Debian's packages when it is missing, starts it, and creates the garage
# database, its user and the tables of schema.sql, for the tests and the example.
set -e
if ! command -v mariadbd >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS garage;
CREATE USER IF NOT EXISTS 'garage'@'%' IDENTIFIED BY 'garage';
GRANT ALL ON garage.* TO 'garage'@'%';
SQL
mariadb garage < "$(dirname "$0")/schema.sql"
