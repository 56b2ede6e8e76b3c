#!/bin/sh
# Starts MariaDB (as root), loads src/schema.sql and creates the user that the configs name.
set -e
service mariadb start
mariadb < "$(dirname "$0")/src/schema.sql"
mariadb -e "CREATE USER IF NOT EXISTS 'security'@'%' IDENTIFIED BY 'security';
  GRANT ALL ON utilizadores.* TO 'security'@'%'; GRANT ALL ON imagens.* TO 'security'@'%';"
