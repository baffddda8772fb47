#!/usr/bin/env bash
# Starts MariaDB if it is not running, creates the database DSVDRL and the user lvdr (password lvdr)
# if missing, and loads the schema DSVDRLlib/db/DSVDRL.sql. Safe to run again.
set -e
cd "$(dirname "$0")"
if ! mysqladmin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || {
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mysqld_safe >/dev/null 2>&1 &)
  }
  for i in $(seq 30); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS DSVDRL;
CREATE USER IF NOT EXISTS 'lvdr'@'localhost' IDENTIFIED BY 'lvdr';
CREATE USER IF NOT EXISTS 'lvdr'@'127.0.0.1' IDENTIFIED BY 'lvdr';
GRANT ALL ON DSVDRL.* TO 'lvdr'@'localhost', 'lvdr'@'127.0.0.1';
SQL
mysql -u root DSVDRL < DSVDRLlib/db/DSVDRL.sql
echo "MariaDB is running; database DSVDRL is ready."
